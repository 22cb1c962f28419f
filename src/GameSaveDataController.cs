/*
 * Owns the single save state. On Start it waits for GameSettings, loads MainGameData into
 * saveState, runs MatchSettings unlock setup and then raises IsInitialised, which other components
 * poll before they read save data. A save serialises saveState to indented Json.NET text, copies
 * it into a fixed zero-padded buffer and writes that buffer over the target file. A load
 * deserialises the file and falls back to fresh data only when the file is absent. The static
 * accessors use the singleton in play mode and scan the loaded scenes in edit mode.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Framework;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;

public class GameSaveDataController : SingletonBehaviour<GameSaveDataController>
{
    /// <summary>
    /// Upper bound on a save: JSON longer than this many bytes makes the copy into _writeBuffer
    /// throw, so that save fails.
    /// </summary>
    private const int c_BufferSize = 1048576;

    /// <summary>
    /// Shared and reused by every save, and written out whole, so each save file is exactly
    /// c_BufferSize bytes.
    /// </summary>
    private byte[] _writeBuffer = new byte[c_BufferSize];

    private const string c_PersistentDataSubFolder = "GameData";
    private const string c_DefaultSaveFileName = "MainSave";
    public const string c_SaveFileSuffix = "pill";

    /// <summary>
    /// Set only after the load and the unlock setup finish; SetActiveBasedOnUnlock waits on it.
    /// </summary>
    public static bool IsInitialised;

    public MainGameData saveState;

    private static string MainSaveFolder { get { return Path.Combine(Application.persistentDataPath, c_PersistentDataSubFolder); } }

    protected override void Awake()
    {
        base.Awake();
        // Keeps the controller and its loaded saveState alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }
    // Start is called before the first frame update.
    private IEnumerator Start()
    {
        while (! GameSettings.HasInstance)
        {
            yield return null;
        }
        Initialise();
    }

    private void Initialise()
    {
        PerformLoad();
        MatchSettings.PopulateNewMatchSettingUnlocks();
        IsInitialised = true;
    }

    public void PerformSave(string overridePath = null)
    {
        string pathUsed; 
        // On failure nothing is logged here, because SaveGameDataToDisk has already logged the
        // error and left pathUsed empty.
        if (SaveGameDataToDisk(saveState, out pathUsed, overridePath))
        {
            Debug.LogFormat("[GAMESAVEDATACONTROLLER] - Game Saved to {0}", pathUsed);
        }
    }

    public void PerformLoad(string overridePath = null, bool considerVersioning = true)
    {
        // A null or empty override falls back to the default path; if the file exists but can't be
        // fully read, saveState becomes null.
        saveState = LoadGameDataFromPath(overridePath.IsNullOrEmpty() ? GetSavePath() : overridePath, considerVersioning );
    }

    public void ClearSaveData(bool clearLiveState = true, string overridePath = null)
    {
       // With clearLiveState false, the current state is written unchanged and this only rewrites
       // the save file.
       if(clearLiveState)
        {
            saveState = GetFreshGameData();
        }
        PerformSave(overridePath);
    }

    private string GetSavePath()
    {
        return Path.Combine(MainSaveFolder, string.Format("{0}.{1}", c_DefaultSaveFileName, c_SaveFileSuffix));
    }

    private MainGameData GetFreshGameData()
    {
        MainGameData newGameData = new MainGameData();
        newGameData.InitialiseMainData();
        return newGameData;
    }

    private bool SaveGameDataToDisk(MainGameData stateToSave, out string pathUsed, string overridePath = null)
    {

        try
        {
            // The default folder is created even when an override path is given, and the
            // override's own folder is not created.
            if (!Directory.Exists(MainSaveFolder))
            {

                Directory.CreateDirectory(MainSaveFolder);
            }


            if (overridePath.IsNullOrEmpty())
            {
                pathUsed = GetSavePath();
            }
            else
            {
                pathUsed = overridePath;
            }

            // saveBytes is the shared _writeBuffer itself, so all c_BufferSize bytes are written:
            // the JSON followed by zero padding.
            var saveBytes = GetMainDataAsBytes(stateToSave);

            using (FileStream fileIO = File.Open(pathUsed, FileMode.Create, FileAccess.Write))
            {
                fileIO.Write(saveBytes, 0, saveBytes.Length);

            }

            return true;
        }
        catch (Exception ex)
        {
            // Any exception ends here, including a rethrown serialisation error or JSON too large
            // for the buffer, and the method returns false.
            Debug.LogError("Caught Exception trying to save level data: " + ex.Message);
        }
        pathUsed = string.Empty;
        return false;
    }

    public MainGameData LoadGameDataFromPath(string pathToLoadFrom, bool considerVersioning = true)
    {
        bool shouldInitialiseFromDefault = false;
        // There are three outcomes: a fully read file is deserialised and returned, a missing file
        // gives fresh default data, and an existing file that fails to read gives null.
        if (File.Exists(pathToLoadFrom))
        {
            byte[] readData; 
            if(ReadBytesFromPath(pathToLoadFrom, out readData))
            {
                //JSON Deserialise
                string loadedString = System.Text.Encoding.UTF8.GetString(readData);
                // These settings match GetMainDataAsBytes, so the reference ids written under
                // PreserveReferencesHandling.All are resolved on read.
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.Formatting = Formatting.Indented;
                settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
                settings.PreserveReferencesHandling = PreserveReferencesHandling.All;
                // Exceptions from deserialisation are not caught here and reach the caller.
                MainGameData returnValue = JsonConvert.DeserializeObject<MainGameData>(loadedString, settings);
                Debug.LogFormat("[GAMESAVEDATACONTROLLER] - Game Loaded from {0}", pathToLoadFrom);
                return returnValue;
            }
        }
        else
        {
            shouldInitialiseFromDefault = true;
            Debug.LogFormat("[GAMESAVEDATACONTROLLER] - No game data found");
        }

        if (shouldInitialiseFromDefault)
        {
            Debug.LogFormat("[GAMESAVEDATACONTROLLER] - Initialising savestate from default");
            return GetFreshGameData();
        }
        else
        {
            return null;
        }

    }

    private byte[] GetMainDataAsBytes(MainGameData gameData)
    {
        try
        {

            //JSON Serialise Data
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.Indented;
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
            settings.PreserveReferencesHandling = PreserveReferencesHandling.All;
            var stringToSave = JsonConvert.SerializeObject(gameData, settings);

            //put it into our writebuffer
            var stringBytes = Encoding.UTF8.GetBytes(stringToSave);
            // If the JSON is longer than c_BufferSize this throws, and the catch below logs and
            // rethrows.
            Buffer.BlockCopy(stringBytes, 0, _writeBuffer, 0, stringBytes.Length);

            //pad out remaining write buffer with empty bytes
            for (int i = stringBytes.Length; i < _writeBuffer.Length; i++)
            {
                // Zeroing clears any leftovers of a longer earlier save from the shared buffer;
                // for example, 300 bytes of JSON leaves bytes 300 to 1048575 set to 0.
                _writeBuffer[i] = 0;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("Error Serializing main save data: MESSAGE: {0} \nSTACKTRACE: {1}", ex.Message, ex.StackTrace));
            // Rethrown so that the save fails before the file is opened, and the file keeps the
            // last good save.
            throw;
        }
        return _writeBuffer;
    }

    private bool ReadBytesFromPath(string pathToRead, out byte[] readData)
    {
        // Starting at -1 means a failed open never matches bytesRead; a zero-length file counts as
        // a full read.
        int numBytes = -1;
        int bytesRead = 0;
        readData = null;

        try
        {
            // Only IOException is swallowed; other exceptions, such as
            // UnauthorizedAccessException, propagate out.
            using (FileStream fileIO = File.Open(pathToRead, FileMode.Open, FileAccess.Read))
            {
                // Read may return fewer bytes than requested, and the final comparison reports
                // that as a failure.
                numBytes = (int)fileIO.Length;
                readData = new byte[numBytes];
                bytesRead = fileIO.Read(readData, 0, numBytes);
            }
        }
        catch (IOException)
        {
           
        }
        //check that we actually read every byte
        return (numBytes == bytesRead);
    }

    public static GameSaveDataController GetInstanceSafely()
    {
        GameSaveDataController returnValue = null;
        // Play mode uses the singleton; edit mode searches every loaded scene and returns the
        // first controller found, inactive ones included.
        if (Application.isPlaying)
        {
            returnValue = Instance;
        }
        else
        {
            List<GameSaveDataController> resources = FindAllObjectsOfTypeExpensive<GameSaveDataController>().ToList();
            if(resources.Count > 0)
            {
                returnValue = resources[0];
            }
        }

        return returnValue;
    }

    public static MainGameData GetMainData()
    {
        MainGameData returnData = null;
        if (Application.isPlaying)
        {
            if(HasInstance)
            {
                returnData = Instance?.saveState;
            }
        }
        else
        {
            List<GameSaveDataController> resources = FindAllObjectsOfTypeExpensive<GameSaveDataController>().ToList();
            if (resources.Count > 0)
            {
                returnData = resources[0].saveState;
            }
        }
        return returnData;
    }

    /// <summary>
    /// Lazily walks each root object's whole hierarchy, inactive children included, so the cost
    /// grows with scene size; ToList in the callers walks every match even though only the first is
    /// used.
    /// </summary>
    public static IEnumerable<T> FindAllObjectsOfTypeExpensive<T>(bool onlyActiveScene = false) where T : Component
    {
        foreach (GameObject go in onlyActiveScene ? GetRootGameObjectsActiveScene() : GetRootGameObjectsAllScenes())
        {
            foreach (T component in go.GetComponentsInChildren<T>(true))
            {
                yield return component;
            }
        }
    }

    private static IEnumerable<GameObject> GetRootGameObjectsActiveScene()
    {
        GameObject[] allObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (GameObject go in allObjects)
        {
            yield return go;
        }
    }

    private static IEnumerable<GameObject> GetRootGameObjectsAllScenes()
    {
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            GameObject[] allObjects = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects();
            foreach (GameObject gameObject in allObjects)
            {
                yield return gameObject;
            }
        }
    }
}

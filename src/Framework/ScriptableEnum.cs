using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// An asset-backed enumeration value. All values are the ScriptableEnum assets in Resources,
    /// ordered by type and name. GUID identifies a value across processes (network, session
    /// properties): an asset may set it, else it is derived from the type and asset name.
    /// </summary>
    public abstract class ScriptableEnum : ScriptableObject
    {
        public string GUID;

        private static ScriptableEnum[] _values;

        private static ScriptableEnum[] Values
        {
            get
            {
                if (_values == null)
                {
                    _values = Resources.LoadAll<ScriptableEnum>("")
                        .OrderBy(v => v.GetType().FullName, StringComparer.Ordinal)
                        .ThenBy(v => v.name, StringComparer.Ordinal)
                        .ToArray();
                    foreach (ScriptableEnum value in _values)
                    {
                        if (string.IsNullOrEmpty(value.GUID))
                        {
                            value.GUID = DeriveGUID(value);
                        }
                    }
                }
                return _values;
            }
        }

        public static void EnsureInstancesAreLoaded()
        {
            _ = Values;
        }

        public static ScriptableEnum GetValueFromGUID(string guid)
        {
            return Array.Find(Values, v => v.GUID == guid);
        }

        protected static T GetValue<T>(string assetName) where T : ScriptableEnum
        {
            return Values.OfType<T>().FirstOrDefault(v => v.name == assetName);
        }

        protected static T[] GetValues<T>() where T : ScriptableEnum
        {
            return Values.OfType<T>().ToArray();
        }

        // 32 lowercase hex characters, like a Unity asset GUID; fits a FixedString64Bytes.
        private static string DeriveGUID(ScriptableEnum value)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(value.GetType().FullName + "/" + value.name));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}

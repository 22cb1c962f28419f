using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

// This is all just for serializing custom types possibly more efficiently than netcode's built in way
public static class NetworkSerialization
{
    /// <summary>
    /// Rejects negative counts, byte totals beyond int range, and counts needing more bytes than
    /// remain. For example, 1000 Vector2s require 8000 bytes left. A corrupt length therefore
    /// throws before a huge list is allocated.
    /// </summary>
    private static void CheckReadSize<T>(BufferSerializer<T> serializer, int count, int elementSize) where T : IReaderWriter
    {
        // The long multiply guards the range first. Short-circuiting means the int multiply for
        // PreCheck only runs once it cannot overflow.
        if (count < 0 || (long)count * elementSize > int.MaxValue || !serializer.PreCheck(count * elementSize))
        {
            throw new System.OverflowException($"Invalid list size {count} for the remaining buffer");
        }
    }
    /// <summary>
    /// Wire format is an int count followed by that many Vector2 values. A null list is written as
    /// count 0 and read back as an empty list, not null.
    /// </summary>
    public struct NetworkedVector2List : INetworkSerializable
    {
        public List<Vector2> MyVectors;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                // If it's a reader (i.e. receiving data), read the array size first
                int arraySize = 0;
                serializer.SerializeValue(ref arraySize);

                // Initialize the list
                CheckReadSize(serializer, arraySize, 2 * sizeof(float));
                MyVectors = new List<Vector2>(arraySize);

                // Loop through the network array, 
                for (int i = 0; i < arraySize; i++)
                {
                    Vector2 vector2 = new Vector2();
                    serializer.SerializeValue(ref vector2);
                    MyVectors.Add(vector2);
                }
            }
            else
            {
                // If it's a writer (i.e. sending data) send the array size first
                int arraySize = MyVectors?.Count ?? 0;
                serializer.SerializeValue(ref arraySize);

                // Send this array as network array
                if (MyVectors != null)
                    foreach (Vector2 vector in MyVectors)
                    {
                        // A foreach variable cannot be passed by ref, hence the local copy.
                        Vector2 myVector = vector;
                        serializer.SerializeValue(ref myVector);
                    }
            }
        }
    }
    /// <summary>
    /// Wire format is an outer count, then each inner list as its own count followed by its floats.
    /// Null inner lists are written as count 0 and read back empty.
    /// </summary>
    public struct NetworkedFloatListList : INetworkSerializable
    {
        public List<List<float>> MyFloatLists;

        public NetworkedFloatListList(List<List<float>> initialLists)
        {
            MyFloatLists = initialLists;
        }
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                // If it's a reader (i.e. receiving data), read the array size first
                int arraySize = 0;
                serializer.SerializeValue(ref arraySize);

                // Initialize the list
                CheckReadSize(serializer, arraySize, sizeof(int));
                MyFloatLists = new List<List<float>>(arraySize);

                // Loop through the network array, 
                for (int i = 0; i < arraySize; i++)
                {
                    int innerArraySize = 0;
                    serializer.SerializeValue(ref innerArraySize);

                    // Checked per inner list against what remains after the earlier lists.
                    CheckReadSize(serializer, innerArraySize, sizeof(float));
                    List<float> innerList = new List<float>(innerArraySize);

                    for (int j = 0; j < innerArraySize; j++)
                    {
                        float listItem = 0;
                        serializer.SerializeValue(ref listItem);
                        innerList.Add(listItem);
                    }

                    MyFloatLists.Add(innerList);
                }
            }
            else
            {
                // If it's a writer (i.e. sending data) send the array size first
                int arraySize = MyFloatLists?.Count ?? 0;
                serializer.SerializeValue(ref arraySize);

                // Send this array as network array
                if (MyFloatLists != null)
                    foreach (List<float> myFloatList in MyFloatLists)
                    {
                        int innerListSize = myFloatList?.Count ?? 0;
                        serializer.SerializeValue(ref innerListSize);

                        if (myFloatList != null)
                            for (int i = 0; i < innerListSize; i++)
                            {
                                float myValue = myFloatList[i];
                                serializer.SerializeValue(ref myValue);
                            }
                    }
            }
        }
    }
    /// <summary>
    /// Wire format is an int count then the ints. Null writes as 0 and reads back empty.
    /// </summary>
    public struct NetworkedIntList : INetworkSerializable
    {
        public List<int> MyInts;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                // If it's a reader (i.e. receiving data), read the array size first
                int arraySize = 0;
                serializer.SerializeValue(ref arraySize);

                // Initialize the list
                CheckReadSize(serializer, arraySize, sizeof(int));
                MyInts = new List<int>(arraySize);

                // Loop through the network array, 
                for (int i = 0; i < arraySize; i++)
                {
                    int myInt = 0;
                    serializer.SerializeValue(ref myInt);
                    MyInts.Add(myInt);
                }
            }
            else
            {
                // If it's a writer (i.e. sending data) send the array size first
                int arraySize = MyInts?.Count ?? 0;
                serializer.SerializeValue(ref arraySize);

                // Send this array as network array
                if (MyInts != null)
                    foreach (int myInt in MyInts)
                    {
                        int myNetworkedInt = myInt;
                        serializer.SerializeValue(ref myNetworkedInt);
                    }
            }
        }
    }
    /// <summary>
    /// Wire format is an int count then the floats. Null writes as 0 and reads back empty.
    /// </summary>
    public struct NetworkedFloatList : INetworkSerializable
    {
        public List<float> MyFloats;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                // If it's a reader (i.e. receiving data), read the array size first
                int arraySize = 0;
                serializer.SerializeValue(ref arraySize);

                // Initialize the list
                CheckReadSize(serializer, arraySize, sizeof(float));
                MyFloats = new List<float>(arraySize);

                // Loop through the network array, 
                for (int i = 0; i < arraySize; i++)
                {
                    float myFloat = 0f;
                    serializer.SerializeValue(ref myFloat);
                    MyFloats.Add(myFloat);
                }
            }
            else
            {
                // If it's a writer (i.e. sending data) send the array size first
                int arraySize = MyFloats?.Count ?? 0;
                serializer.SerializeValue(ref arraySize);

                // Send this array as network array
                if (MyFloats != null)
                    foreach (float myFloat in MyFloats)
                    {
                        float myNetworkedFloat = myFloat;
                        serializer.SerializeValue(ref myNetworkedFloat);
                    }
            }
        }
    }
}

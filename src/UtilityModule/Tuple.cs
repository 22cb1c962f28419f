/*
 * Generic mutable pair with public fields that supports .NET ISerializable custom serialization.
 * GetObjectData writes the fields under the names "Item1" and "Item2", and the serialization
 * constructor reads them back by those names.
 */
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace UtilityModule
{
    [System.Serializable]
    public class Tuple<T1, T2> : ISerializable
    {


        public T1 Item1;

        public T2 Item2;

        /// <summary>Sets all the items.</summary><param name="info">The info.</param><param name="context">The context.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Item1", Item1);
            info.AddValue("Item2", Item2);
        }

        /// <summary>Initializes a new instance of the <see cref="T:UtilityModule.Tuple`2" /> class.</summary><param name="info">The info.</param><param name="context">The context.</param>
        public Tuple(SerializationInfo info, StreamingContext context)
        {
            // Walks the stored entries and reads only the two known names, ignoring any others. A
            // missing entry leaves that field at its type's default.
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry current = enumerator.Current;
                switch (current.Name)
                {
                    case "Item1":
                        Item1 = (T1)info.GetValue("Item1", typeof(T1));
                        break;
                    case "Item2":
                        Item2 = (T2)info.GetValue("Item2", typeof(T2));
                        break;
                }
            }
        }

        /// <summary>
        /// Plain constructor for direct use.
        /// </summary>
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}

using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Assets.Scripts.Service.Persistence
{
    /// <summary>
    /// Writes a FieldNamePair as three named values. SetObjectData reads the same three keys back,
    /// so the names must match on both sides.
    /// </summary>
    public class FieldNamePairSerializationSurrogate : ISerializationSurrogate
    {
        private const bool kTestIfSerializable = true;

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            FieldNamePair dataToSerialize = (FieldNamePair)obj;

            info.AddValue("FieldName", dataToSerialize.FieldName); // the actual field name
            info.AddValue("TypeString", dataToSerialize.TypeString); // the type of the object to restore back
            info.AddValue("Data", dataToSerialize.Data); // the data

            //Test serializing game code right now to make sure we can serialize the data properly
            if (Application.isEditor && dataToSerialize.Data != null)
            {
                // In the editor only, the data is serialized again into a throwaway stream. A
                // field that cannot be serialized is then logged by name, and the exception is
                // swallowed so the outer serialization carries on.
                try
                {
                    MemoryStream mem = new MemoryStream(1000);
                    // Uses the same surrogate selector and context as the real pass, so the trial
                    // handles the data the same way.
                    BinaryFormatter formatter = new BinaryFormatter(new PersistenceSurrogateSelector(context), context);
                    formatter.Serialize(mem, dataToSerialize.Data);
                }
                catch (Exception e)
                {
                    Debug.LogError("Could not serialize field " + dataToSerialize.FieldName + " because exception " +
                                   e);
                }
            }
        }

        public object SetObjectData(object obj, // the object that was created - FieldNamePair in this case
            SerializationInfo info, // the information we placed when we created the object
            StreamingContext context, // irrelevant in this example - something to do with not having started the deserialisation process
            ISurrogateSelector selector) // how to choose a new surrogate decorator if this decorator needs another
        {
            string fieldName = info.GetString("FieldName");

            try
            {
                string type = info.GetString("TypeString");
                // Type lookup ignores case and throws on an unknown name. That exception lands in
                // the catch below.
                Type t = Type.GetType(type, true, true);

                
                object data = info.GetValue("Data", t); // data

                return new FieldNamePair(fieldName, type, data);
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to restore FieldNamePair " + fieldName + " due to exception " + e);
            }

            // Any failure while restoring yields null, not a FieldNamePair, so callers must expect
            // null entries.
            return null;
        }
    }
}

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GeneralHelpers
{
    public enum SerializeMode { Binary };

    public static class Serializer
    {
        public static void Serialize(SerializeMode mode, object obj, string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Fills obj from the file; when the file can't be read obj is left as it was.
        /// </summary>
        public static void Deserialize<T>(ref T obj, string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    obj = (T)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A deep copy through the binary formatter.
        /// </summary>
        public static object Clone(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }

        public static T Clone<T>(T obj)
        {
            return (T)Clone((object)obj);
        }
    }
}

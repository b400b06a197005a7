using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
namespace Calnedex
{
    //----------------------------------------
    //ObservableCollection - doesn't serialize. So we created this class to allow us to serialize an ObservableCollection
    //----------------------------------------
    [Serializable]
    public class SerialableCollection<T> : ObservableCollection<T>, ISerializable
    {
        /// <summary>
        /// Filled by neither serialization path shown; the stored count is written under this
        /// field's name but read back into a local.
        /// </summary>
        public int SerialableCollectionNum;
        public SerialableCollection()
        {
        }





        #region Assign / Restore Serialized values

        //standard ISerializable method to assign serialized values
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Items are stored under keys numbered 0 to Count-1, so three items become keys ending
            // in 0, 1 and 2, in list order.
            int i = 0;
            info.AddValue("SerialableCollectionNum", this.Count);
            foreach (T item in this)
            {
                info.AddValue("SerialableCollectionNumItem" + i.ToString(), item);
                i++;
            }
        }

        //standard Constructor to restore serialized values. IMPORTANT: define constructor as "protected"
        protected SerialableCollection(SerializationInfo info, StreamingContext context)
        {
            // The count written first bounds the loop, so keys must run without gaps; a missing
            // index makes GetValue throw.
            int num = info.GetInt32("SerialableCollectionNum");
            for (int i = 0; i < num; i++)
            {
                T item = (T)info.GetValue("SerialableCollectionNumItem" + i.ToString(), typeof(T));
                // Add raises CollectionChanged per item, though no handler can be attached yet
                // during construction.
                this.Add(item);
            }
        }

        #endregion 
    }


}

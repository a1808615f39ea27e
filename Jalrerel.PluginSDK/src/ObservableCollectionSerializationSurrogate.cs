/*
 * Binary-serialization surrogate for collections of T. GetObjectData copies the collection into an
 * array stored under the "items" key, and SetObjectData reads that array back and builds a new
 * ObservableCollection from it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NETXPF.Library;
using System.Collections;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    ///  Serializes an observable collection, as stored in systemgrades.xml. Does not appear to be needed
    ///  though...
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal sealed class ObservableCollectionSerializationSurrogate<T> : ISerializationSurrogate
    {
        private const string _itemsKey = "items";

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            // obj must implement ICollection<T>; otherwise the cast gives null and reading Count
            // throws.
            ICollection<T> collection = obj as ICollection<T>;
            T[] items = new T[collection.Count];
            collection.CopyTo(items, 0);
            info.AddValue(_itemsKey, items);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            T[] items = info.GetValue(_itemsKey, typeof(T[])) as T[];
            // Returns a new instance instead of filling obj, so the formatter uses the returned
            // object.
            return (new ObservableCollection<T>(new List<T>(items)));
        }
    }
}

/*
 * Maps a type to a factory for its formatter. Find walks the entries and invokes the factory of
 * the first key the object's type is assignable to, so a base-class or interface key also serves
 * derived types. A null argument throws ArgumentNullException, and no match throws an Exception
 * naming the type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Generic.Formatters
{
    [Serializable]
    public class FormattersCollection : System.Collections.Generic.Dictionary<System.Type, System.Func<IFormatter>>
    {
        public FormattersCollection()
        {
        }

        public FormattersCollection(IDictionary<System.Type, System.Func<IFormatter>> dict):base(dict)
        {
            
        }

        /// <summary>
        /// Serialization constructor, used when the serializable dictionary is restored.
        /// </summary>
        protected FormattersCollection(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        public IFormatter Find(IUrlFormattable formattable)
        {
            if (formattable == null)
            {
                throw new ArgumentNullException("formattable");
            }

            foreach (var formatter in this)
            {
                if (formatter.Key.IsAssignableFrom(formattable.GetType()))
                {
                    return formatter.Value.Invoke();
                }
            }
            
            throw new Exception(string.Format("Can not find formatter for: {0}", formattable.GetType()));
        }
    }
}

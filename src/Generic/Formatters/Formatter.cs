/*
 * Turns an object into a URL query fragment. The untyped ToQuery returns null for a null subject
 * and throws ArgumentException when the subject is not a T; otherwise it casts the subject and
 * passes it to the typed override.
 */
using System;
using System.Web;

namespace WeldeRia.MK.Ocr.Generic.Formatters
{
    public interface IFormatter
    {
        string ToQuery(object subject);
    }

    public interface IFormatter<T> : IFormatter
    {
        string ToQuery(T subject);
    }

    public abstract class Formatter<T> : IFormatter<T>
    {
        public abstract string ToQuery(T subject);

        public string ToQuery(object subject)
        {
            if(subject == null)
            {
                return null;
            }

            if (!typeof(T).IsAssignableFrom(subject.GetType()))
            {
                throw new ArgumentException("subject");
            }

            return ToQuery((T)subject);
        }
    }
}

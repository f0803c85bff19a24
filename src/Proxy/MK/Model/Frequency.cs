/*
 * Pairs a key of any type with a settable integer count.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System.Diagnostics;

    [DebuggerDisplay("{Key} => {Count}")]
    public class Frequency<T>
    {
        public T Key { get; set; }

        public int Count { get; set; }
    }
}

/*
 * Serializable exception with a parameterless constructor and no members of its own beyond
 * System.Exception.
 */
using System;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    [Serializable]
    public class ExternalPdfSplitRequiredException : System.Exception
    {
        public ExternalPdfSplitRequiredException()
        {

        }
    }
}

/*
 * Serializable record for one poster: a hidden flag, a title, iURL, a pdfImage flag, and the
 * pdfURL, ytURL and extURL fields.
 */
using System;

namespace Serializables
{
    [Serializable]
    public class PosterData
    {
        public bool hidden;
        public string iURL;
        public bool pdfImage;
        public string pdfURL;
        public string title;
        public string ytURL;
        public string extURL;
    }
}

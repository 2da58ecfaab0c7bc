/*
 * Holds a Persent integer and a Message string, both freely settable.
 */
namespace P10PCUpdate
{
    class DownloadInfo
    {
        public int Persent
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
}

/*
 * Keeps plain strings under the file name recenturls.csv, and stores and reads back each string
 * unchanged with no escaping.
 */
namespace VimeoViewer.Model
{
    public class StringCollection : StorableCollection<string>
    {
        public StringCollection() : base("recenturls.csv") { }

        override protected string Serialize(string item)
        {
            return item;
        }

        override protected string Deserialize(string readLine)
        {
            return readLine;
        }
    }
}

namespace KDMControls.Controls
{
    /// <summary>
    /// 词条；新建的词条id为-1
    /// </summary>
    public class WordItem
    {
        public WordItem()
        {
            id = -1;
        }

        public int id { get; set; }

        public string word { get; set; }

        public string detail { get; set; }
    }
}

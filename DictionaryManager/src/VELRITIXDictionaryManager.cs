/*
 * Keeps one shared list of dictionaries, read from the Dictionary database under
 * GlobleParam.DataPath, and answers lookups against that database's IrregularWord and FullDict
 * tables. The single instance is built on first use of Instance. Its constructor opens the
 * database and calls Refresh, which rebuilds DictLists from the Dictionary table. GetDictionary
 * hands out one VELRITIXEnDictionary per listed id and caches it on the matching DictionaryInfo.
 * VELRITIXEnDictionary.GetItem calls GetIrregularWord for a stem and falls back on
 * GetWordInFullDict when its own table has no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using KDMUtils;
using System.Data.SQLite;
using SevenZip;
using KDMDBManager;

namespace DictionaryManager
{
   

    public class VELRITIXDictionaryManager
    {
        /// <summary>
        /// Connection to the shared Dictionary database, used by Refresh, GetIrregularWord and
        /// GetWordInFullDict.
        /// </summary>
        private DBOper db_Dict;
        private static VELRITIXDictionaryManager _instance;

        /// <summary>
        /// Created on the first read and reused after that. Creation opens the database and loads
        /// DictLists, so the first read does database work. No locking guards creation.
        /// </summary>
        public static VELRITIXDictionaryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VELRITIXDictionaryManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Filled by Refresh; each entry can also cache its opened dictionary in dict.
        /// </summary>
        public List<DictionaryInfo> DictLists = new List<DictionaryInfo>();

        private VELRITIXDictionaryManager()
        {
            db_Dict = new DBOper(GlobleParam.DataPath + "Dictionary");
            Refresh();
        }

        /// <summary>
        /// Clears DictLists and adds one new DictionaryInfo per row. The new entries have dict set
        /// to null, so dictionaries opened earlier through GetDictionary are dropped and reopened
        /// on the next call.
        /// </summary>
        public void Refresh()
        {
            DictLists.Clear();
            using (SQLiteDataReader reader = db_Dict.ExecuteReader("SELECT id,dict_name,lang_type,author,desc,thumbnail0,thumbnail1,back_end,back_end_width,back_end_height,back_end_left,back_end_top,book_width,book_height FROM Dictionary;"))
            {
                // A null reader leaves the list empty instead of throwing.
                while (reader != null && reader.Read())
                {
                    try
                    {
                        // A row whose conversion throws is skipped and the remaining rows still
                        // load. lang_type is a plain cast, so a stored 2 yields a DictLanguage
                        // with no named member.
                        DictLists.Add(new DictionaryInfo
                        {
                            id = DBManager.GetString(reader, 0),
                            dict_name = DBManager.GetString(reader, 1),
                            lang_type = (DictLanguage)DBManager.GetInt(reader, 2),
                            author = DBManager.GetString(reader, 3),
                            desc = DBManager.GetString(reader, 4),
                            thumbnail0 = DBManager.GetString(reader, 5),
                            thumbnail1 = DBManager.GetString(reader, 6),
                            backened_image = DBManager.GetString(reader, 7),//背板图片
                            backend_width = DBManager.GetInt(reader, 8),
                            backend_height = DBManager.GetInt(reader, 9),
                            bleft = DBManager.GetInt(reader, 10),//left值
                            btop = DBManager.GetInt(reader, 11),//top值
                            book_width=DBManager.GetInt(reader,12),
                            book_height=DBManager.GetInt(reader,13)
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Matches the lowercased IrrWord column against word, which callers pass already
        /// lowercased. Returns the first OrigWord found, or null when no row matches or the query
        /// throws.
        /// </summary>
        public string GetIrregularWord(string word)
        {
            string sql = "SELECT OrigWord FROM IrregularWord WHERE lower(IrrWord)=@word";

            try
            {
                using (var reader = db_Dict.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@word", word) }))
                {
                    if (reader.Read())
                    {
                        return reader.GetString(0);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 在完整词典中获取词条
        /// </summary>
        /// <param name="word">要查询的词条原词，所有字母都是小写</param>
        /// <returns>返回查询到的词条对象</returns>
        public KDMControls.Controls.WordItem GetWordInFullDict(string word, string origWord)
        {
            //获取单词完整的信息
            string sql = "SELECT id, Lang, Detail FROM FullDict WHERE lower(Lang)=@word";
            // Searches FullDict for the word itself. When a stem is given it also searches for the
            // stem and the stem plus "e", so "liked" with stem "lik" tries "liked", "lik" and
            // "like".
            List<SQLiteParameter> parameters = new List<SQLiteParameter> { new SQLiteParameter("@word", word) };
            if (!string.IsNullOrEmpty(origWord))
            {
                // ORDER BY is added only when there is a stem. Descending Lang puts a longer word
                // before its own prefix, so "liked" wins over "like" when both exist. Without a
                // stem, no order is requested.
                sql += " OR lower(Lang)=@origWord OR lower(Lang)=@origWordE ORDER BY Lang DESC;";
                parameters.Add(new SQLiteParameter("@origWord", origWord));
                parameters.Add(new SQLiteParameter("@origWordE", origWord + "e"));
            }

            try
            {
                using (var reader = db_Dict.ExecuteReader(sql, parameters.ToArray()))
                {
                    if (reader.Read())
                    {
                        // Only the first row is used. Here Detail is read as a plain string with
                        // no 7-Zip extraction, unlike VELRITIXEnDictionary.GetNormalItem.
                        return new KDMControls.Controls.WordItem
                        {
                            id = reader.GetInt32(0),
                            detail = DBManager.GetString(reader,2),
                            word = DBManager.GetString(reader,1)
                        };
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on no match and on any exception, which is swallowed.
            return null;
        }

        /// <summary>
        /// 根据词典标识获取一个词典对象
        /// </summary>
        /// <param name="id">词典标识</param>
        /// <returns>返回词典对象</returns>
        public VELRITIXEnDictionary GetDictionary(string id)
        {
            // Linear search in which the first entry with an equal id wins. The id also serves as
            // the database file name under GlobleParam.DataPath. A VELRITIXEnDictionary is built
            // whatever lang_type says.
            foreach (var item in DictLists)
            {
                if (item.id == id)
                {
                    if (item.dict == null)
                    {
                        item.dict = new VELRITIXEnDictionary(item.id);
                    }
                    return item.dict;
                }
            }
            // Null when no entry has this id; rows added to the table later appear only after
            // Refresh.
            return null;
        }

    }

    /// <summary>
    /// One row of the Dictionary table. The attributes control how a property editor shows, names,
    /// groups and orders each field.
    /// </summary>
    public class DictionaryInfo
    {
        [System.ComponentModel.Category("图书|基本信息")]
        [System.ComponentModel.Browsable(false)]
        [PropertyEditorLibrary.SortOrder(100)]
        public string id { get; set; }

        [System.ComponentModel.Description("词典语言")]
        public DictLanguage lang_type { get; set; }

        [System.ComponentModel.Description("词典名称")]
        public string dict_name { get; set; }

        [System.ComponentModel.Description("作者")]
        public string author { get; set; }

        [System.ComponentModel.Description("宽度")]
        public int book_width { get; set; }

        [System.ComponentModel.Description("高度")]
        public int book_height { get; set; }

        [PropertyEditorLibrary.WideProperty]
        [PropertyEditorLibrary.Height(100)]
        [System.ComponentModel.DisplayName("图书描述")]
        public string desc { get; set; }

        [System.ComponentModel.DisplayName("缩略图")]
        [PropertyEditorLibrary.FilePath("图像文件 (*.jpg,*.png)|*.jpg;*.png|所有文件 (*.*)|*.*", ".jpg")]
        public string thumbnail0{ get; set; }

        [System.ComponentModel.DisplayName("缩略图")]
        [PropertyEditorLibrary.FilePath("图像文件 (*.jpg,*.png)|*.jpg;*.png|所有文件 (*.*)|*.*", ".jpg")]
        public string thumbnail1 { get; set; }

        /// <summary>
        /// 显示词典背板图片
        /// </summary>
        [PropertyEditorLibrary.FilePath("图像文件 (*.jpg,*.png)|*.jpg;*.png|所有文件 (*.*)|*.*", ".jpg")]
        [System.ComponentModel.DisplayName("背板图片")]
        [System.ComponentModel.Category("阅读器|背板")]
        [PropertyEditorLibrary.SortOrder(200)]
        public string backened_image { get; set; }

        [System.ComponentModel.Description("背板左边位置")]
        public int bleft { get; set; }

        [System.ComponentModel.Description("背板上边位置")]
        public int btop { get; set; }

        [System.ComponentModel.Description("背板宽度")]
        public int backend_width { get; set; }

        [System.ComponentModel.Description("背板高度")]
        public int backend_height { get; set; }

        /// <summary>
        /// Cache filled by GetDictionary and hidden from the editor; never read from the database.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public VELRITIXEnDictionary dict { get; set; }
    }

    /// <summary>
    /// Stored as its integer value in the lang_type column.
    /// </summary>
    public enum DictLanguage
    {
        [System.ComponentModel.Description("英语")]
        en = 0,
        [System.ComponentModel.Description("简体中文")]
        zh = 1
    }
}

/*
 * Reads and edits the word entries of one dictionary database. The table name is held in
 * DictTable, and the Detail column holds UTF-8 text compressed with 7-Zip. GetItem lowercases and
 * trims the query and asks GetOrigWord for a stem, trying the irregular-word table first and then
 * suffix rules. GetNormalItem then looks up the word, the stem and the stem plus "e" in this
 * table, and the manager's full dictionary is used only if that finds nothing. AddItem uses
 * GetNormalItem to choose between an insert and, after a yes from the user, ModifyItem; DeleteItem
 * removes a row by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows.Controls;
using System.Windows;

using SevenZip;
using KDMDBManager;
using KDMUtils;
using System.Data.SQLite;

namespace DictionaryManager
{
    /// <summary>
    /// 英文词典
    /// </summary>
    public class VELRITIXEnDictionary
    {
        private DBOper db_dict;
        /// <summary>
        /// Formatted straight into every statement; the constructor sets it to "Dict".
        /// </summary>
        public string DictTable { get; set; }

        /// <summary>
        /// db_file is a path relative to GlobleParam.DataPath;
        /// VELRITIXDictionaryManager.GetDictionary passes the dictionary id.
        /// </summary>
        internal VELRITIXEnDictionary(string db_file)
        {
            db_dict = new DBOper(GlobleParam.DataPath+db_file);
            DictTable = "Dict";
        }

        /// <summary>
        /// 把词典中所有词条填充到列表中
        /// </summary>
        /// <param name="lv">词典列表框控件</param>
        public void FillList(ListView lv)
        {
            // Appends every row to lv.Items without clearing it first, extracting and decoding
            // each Detail. If a row fails, the rows already added stay and a message box reports
            // the error.
            string sql = string.Format("SELECT id, Lang,Detail FROM {0};", DictTable);

            try
            {
                using (var reader = db_dict.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        lv.Items.Add(new KDMControls.Controls.WordItem 
                        {
                            id = reader.GetInt32(0),
                            word = DBManager.GetString(reader, 1),
                            detail = Encoding.UTF8.GetString(SevenZipExtractor.ExtractBytes(DBManager.GetBytes(reader, 2)))
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取词条失败：" + ex.Message);
            }
        }


        public KDMControls.Controls.WordItem GetItem(string lang)
        {
            // A null lang throws here; a blank one returns null before any query is run.
            string word = lang.ToLower().Trim();
            if (string.IsNullOrEmpty(word))
            {
                return null;
            }

            // May be null, in which case only the exact word is searched.
            string origWord = GetOrigWord(word);

            KDMControls.Controls.WordItem item = GetNormalItem(word, origWord);
            if (item != null)
            {
                return item;
            }

            // Falls back on the shared FullDict table, using the same word and stem.
            return VELRITIXDictionaryManager.Instance.GetWordInFullDict(word, origWord);
        }

        /// <summary>
        /// Returns a guessed base form, or null when neither the irregular-word table nor a suffix
        /// rule applies. A table entry takes priority over the rules.
        /// </summary>
        private string GetOrigWord(string word)
        {
            string result = VELRITIXDictionaryManager.Instance.GetIrregularWord(word);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            // Plural endings are stripped before the inflection endings are tried, so a word
            // ending in "s" never reaches the "-ed/-ing/-er/-est" rule. The leftmost match wins, so
            // "ies" and "ves" are found before "s": "cities" gives "city" and "wolves" gives "wolf".
            System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex("s$|es$|ies$|ves$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var m = regx.Match(word);
            if (m.Success)
            {
                string last = string.Empty;
                switch (m.Value)
                {
                    case "ies":
                        last = "y";
                        break;
                    case "ves":
                        last = "f";
                        break;
                    default:
                        break;
                }

                // Plain "s" and "es" are simply dropped: "cats" gives "cat" and "boxes" gives
                // "box".
                return word.Substring(0, word.Length - m.Value.Length) + last;
            }

            // As with the plural rule the leftmost match wins, so "carried" becomes "carry".
            System.Text.RegularExpressions.Regex regx2 = new System.Text.RegularExpressions.Regex("ed$|ied$|ing$|er$|est$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var m2 = regx2.Match(word);
            if (m2.Success)
            {
                string last = string.Empty;
                int length = m2.Value.Length;

                switch (m2.Value)
                {
                    case "ied":
                        last = "y";
                        break;
                    default:
                        //-ing、-ed和-er等结尾的词通常有双写现象
                        if (word.Length - length >= 2 && word[word.Length - length - 1] == word[word.Length - length - 2])
                        {
                            // A doubled letter before the ending loses one copy. For "running",
                            // "nn" precedes "ing", so length becomes 4 and the result is "run";
                            // "stopped" gives "stop". The check needs at least two letters before
                            // the ending.
                            length++;
                        }
                        break;
                }

                // With no doubled letter, whatever precedes the ending is kept, so "liked" gives
                // "lik". The stem-plus-"e" query in GetNormalItem then finds "like".
                return word.Substring(0, word.Length - length) + last;

            }
            return null;
        }
        /// <summary>
        /// 在本词典中获取词条
        /// </summary>
        /// <param name="word">要查询的词条原词，所有字母都是小写</param>
        /// <returns>返回查询到的词条对象</returns>
        private KDMControls.Controls.WordItem GetNormalItem(string word, string origWord)
        {
            //获取单词完整的信息
            string sql = string.Format("SELECT id, Lang, Detail FROM {0} WHERE lower(Lang)=@word", DictTable);
            // Uses the same matching and ordering as VELRITIXDictionaryManager.GetWordInFullDict,
            // but against DictTable in this database. A null or empty origWord searches only the
            // exact word.
            List<SQLiteParameter> parameters = new List<SQLiteParameter> { new SQLiteParameter("@word", word) };
            if (!string.IsNullOrEmpty(origWord))
            {
                sql += " OR lower(Lang)=@origWord OR lower(Lang)=@origWordE ORDER BY Lang DESC;";
                parameters.Add(new SQLiteParameter("@origWord", origWord));
                parameters.Add(new SQLiteParameter("@origWordE", origWord + "e"));
            }

            // Only the first row is used. A failed query or extraction is logged, and the method
            // returns null.
            try
            {
                using (var reader = db_dict.ExecuteReader(sql, parameters.ToArray()))
                {
                    if (reader.Read())
                    {
                        // Detail is stored 7-Zip compressed and read back as UTF-8.
                        return new KDMControls.Controls.WordItem
                        {
                            id = reader.GetInt32(0),
                            detail = Encoding.UTF8.GetString(SevenZipExtractor.ExtractBytes(DBManager.GetBytes(reader, 2))),
                            word = reader.GetString(1)
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error("查询词条失败：" + ex.Message);
            }

            return null;

        }

        /// <summary>
        /// 向词典中添加词条，如果已经存在，则询问是否更新词条
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(KDMControls.Controls.WordItem item)
        {
            if (db_dict == null)
            {
                return;
            }

            // Only an entry of this dictionary with the same word counts as existing; stems and
            // the full dictionary are not searched, so adding "cats" leaves "cat" alone.
            KDMControls.Controls.WordItem wordItem = GetNormalItem(item.word.ToLower().Trim(), null);
            // A match puts its id onto item, so the update below targets the existing row.
            if (wordItem != null)
            {
                item.id = wordItem.id;
            }

            // -1 marks a new entry. Any other id, whether it came from the caller or from the
            // match, leads to the update prompt, even if no row has that id.
            if (item.id == -1)
            {
                string sql = string.Format("INSERT INTO {0}(Lang,Detail) VALUES(@word,@detail);", DictTable);

                try
                {
                    db_dict.ExecuteNonQuery(sql, new SQLiteParameter[]
                    {
                        new SQLiteParameter("@word", item.word),
                        new SQLiteParameter("@detail", SevenZipCompressor.CompressBytes(Encoding.UTF8.GetBytes(item.detail)))
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("插入词条失败：" + ex.Message);
                }
            }
            else
            {
                // Answering no leaves the database unchanged.
                if (MessageBox.Show("插入的词条已经存在，是否需要更新？", "词条已经存在", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ModifyItem(item);
                }
            }
        }

        /// <summary>
        /// Overwrites the word and the compressed detail of the row with item.id; if no row has
        /// that id, nothing changes. A null detail makes the encoding throw, and that error is
        /// shown in a message box.
        /// </summary>
        public void ModifyItem(KDMControls.Controls.WordItem item)
        {
            string sql = string.Format("UPDATE {0} SET Lang=@word,Detail=@detail WHERE id=@id;", DictTable);

            try
            {
                db_dict.ExecuteNonQuery(sql, new SQLiteParameter[]
                {
                    new SQLiteParameter("@word", item.word),
                    new SQLiteParameter("@detail", SevenZipCompressor.CompressBytes(Encoding.UTF8.GetBytes(item.detail))),
                    new SQLiteParameter("@id", item.id)
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("更新词条失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 删除词条
        /// </summary>
        /// <param name="item"></param>
        public void DeleteItem(KDMControls.Controls.WordItem item)
        {
            // The integer id is formatted into the statement; an id with no row deletes nothing.
            string sql = string.Format("DELETE FROM {0} WHERE id={1};", DictTable, item.id);
            try
            {
                db_dict.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show("删除词条失败：" + ex.Message);
            }
        }
    }
}

/*
 * Defines the user record and a tree view model that shows library categories with their books.
 * The tree tracks which books a user has added through tri-state check boxes. Refresh rebuilds the
 * tree from the category query, LoadBooks attaches books and checks those listed in the user's own
 * table, and Initialize links each node to its parent. After that, setting IsChecked pushes the
 * value down to the children and makes each ancestor recompute its state. PropertyChanged is
 * raised for every node whose value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Data.SQLite;

namespace UsersManager
{
    public partial class UserInfo
    {
        /** 用户名称 **/
        public string uname { get; set; }
        /** 用户图像 **/
        public string advar { get; set; }
        /** 用户密码 **/
        public string pwd { get; set; }
        /** 角色 **/
        public string role { get; set; }
        /**角色名称 **/
        public string role_name { get; set; }
        /** 最后登录 **/
        public DateTime last_login { get; set; }
        /** 语音开关 **/
        public int volume { get; set; }
        /** 背景音乐开关 **/
        public float music_volume { get; set; }
        /** 字幕 **/
        public string music_margin { get; set; }
        /** mio场景 **/
        public string scene { get; set; }
        /** 书架页数 **/
        public string book_mark { get; set; }
        /** 图书标签 **/
        public string book_time { get; set; }
        /** 是否新用户  0:旧用户 1:新用户 **/
        public int new_user { get; set; }
    }

    /// <summary>
    /// Wraps a Catalog as a tree node. The root may hold no Catalog and then only serves as the
    /// container of top-level categories.
    /// </summary>
    public class CatalogViewModel:INotifyPropertyChanged
    {
        public List<CatalogViewModel>Children{get;private set;}
        public bool IsInitiallySelected { get; private set; }
        public Catalog Cat { get; private set; }
        private CatalogViewModel _parent;

        #region CreateTree

        /// <summary>
        /// Searches the subtree depth-first for a node whose Catalog has the given id and kind.
        /// Nodes without a Catalog are skipped, but their children are still searched. Library and
        /// book ids are matched separately, so a book and a category sharing an id do not collide.
        /// Returns the first match in child order, or null.
        /// </summary>
        public static CatalogViewModel FindCat(CatalogViewModel root,int id,bool bIsLib)
        {
            if (root == null)
                return null;

            if(root.Cat!=null && root.Cat.IsLib==bIsLib)
            {
                if(root.Cat.id==id)
                    return root;
            }

            foreach (CatalogViewModel cat in root.Children)
            {
                CatalogViewModel temp = FindCat(cat, id,bIsLib);
                if (temp != null)
                    return temp;
            }
            return null;
        }

        /// <summary>
        /// 根据catalog树和用户信息构建ViewModel的树结构
        /// </summary>
        /// <param name="ui"></param>
        public void Refresh(UserInfo ui)
        {
            this.Children.Clear();

            using (SQLiteDataReader reader = KDMDBManager.DBManager.QueryClientDB(KDMDBManager.DBManager.GetSQL("QueryAllCatagory")))
            {
                while (reader != null && reader.Read())
                {
                    Catalog cata = new Catalog();
                    cata.id = KDMDBManager.DBManager.GetInt(reader, 0);
                    cata.name = KDMDBManager.DBManager.GetString(reader, 1);
                    cata.parent_id = KDMDBManager.DBManager.GetInt(reader, 3);
                    cata.type = KDMDBManager.DBManager.GetString(reader, 2);
                    cata.IsLib = true;

                    // A parent_id of -1 marks a top-level category. Any other row is attached by
                    // looking up its parent among nodes already built, so a category whose parent
                    // row was not read earlier, or does not exist, is left out of the tree.
                    if (cata.parent_id == -1)
                        Children.Add(new CatalogViewModel(cata));
                    else
                    {
                        CatalogViewModel parent = FindCat(this, cata.parent_id,true);
                        if (parent != null)
                            parent.Children.Add(new CatalogViewModel(cata));
                    }

                }
            }

            //更新图书
            LoadBooks(this, ui);

            // Parent links are set only after all nodes exist, so check changes propagate upward
            // from here on.
            Initialize();
            IsInitiallySelected = true;
        }

        private void LoadBooks(CatalogViewModel root, UserInfo user)
        {
            using (SQLiteDataReader reader = KDMDBManager.DBManager.QueryClientDB("SELECT sid,name,lib FROM Books;"))
            {
                while (reader != null && reader.Read())
                {
                    // The lib column gives the id of the book's category. Books whose category is
                    // not in the tree are skipped.
                    CatalogViewModel parent = FindCat(root, KDMDBManager.DBManager.GetInt(reader, 2),true);
                    if (parent != null)
                    {
                        if (parent.Cat.IsLib == false)//图书
                            continue;

                        Catalog cat = new Catalog();
                        cat.id = KDMDBManager.DBManager.GetInt(reader, 0);
                        cat.name = KDMDBManager.DBManager.GetString(reader, 1);
                        cat.IsLib = false;//图书

                        parent.Children.Add(new CatalogViewModel(cat));
                    }
                    
                }
            }

            //将用户已经添加的图书添加到ViewModel的前面
            using (SQLiteDataReader reader = KDMDBManager.DBManager.QueryClientDB(string.Format("SELECT book,shell_type,shell_position,time1,time2,default_dict FROM {0};", user.book_time)))
            {
                while (reader != null && reader.Read())
                {
                    CatalogViewModel vm = FindCat(root, KDMDBManager.DBManager.GetInt(reader, 0),false);

                    if (vm != null)
                    {
                        if (vm.Cat.IsLib == true)
                            continue;

                        vm.Cat.shell_type = KDMDBManager.DBManager.GetInt(reader, 1);
                        vm.Cat.shell_position = KDMDBManager.DBManager.GetInt(reader, 2);
                        vm.Cat.time1 = KDMDBManager.DBManager.GetString(reader, 3);
                        vm.Cat.time2 = KDMDBManager.DBManager.GetString(reader, 4);
                        vm.Cat.default_dict = KDMDBManager.DBManager.GetString(reader, 5);

                        //已经添加的请数置为true
                        vm.IsChecked = true;
                    }
                }
            }
        }

        #endregion

        #region Constructors

        public CatalogViewModel(Catalog cat)
        {
            this.Cat = cat;
            this.Children = new List<CatalogViewModel>();
        }

        /// <summary>
        /// Recursively sets _parent on every descendant.
        /// </summary>
        void Initialize()
        {
            foreach (CatalogViewModel child in this.Children)
            { 
                child._parent = this; 
                child.Initialize();
            }
        }

        #endregion // Constructors

        #region Presentation Members

        #region IsChecked

        /// <summary>
        /// Gets/sets the state of the associated UI toggle (ex. CheckBox).
        /// The return value is calculated based on the check state of all
        /// child Catalogs.  Setting this property to true or false
        /// will set all children to the same check state, and setting it 
        /// to any value will cause the parent to verify its check state.
        /// </summary>
        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set { this.SetIsChecked(value, true, true); }
        }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returns early when the value is unchanged, which also ends the recursion between
            // parent and children.
            if (value == _isChecked && value.HasValue == _isChecked.HasValue)
                return;
            _isChecked = value;

            // Only a definite true or false is copied down. updateParent is false there, so a
            // child does not re-verify the parent mid-loop.
            if (updateChildren && _isChecked.HasValue)
                this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            this.OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Recomputes this node from its children: the shared value if all agree, otherwise null.
        /// For example, children true, true, false give null, and all true give true. With no
        /// children, the state becomes null.
        /// </summary>
        void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // updateChildren is false so the derived state does not overwrite the children, and
            // the check continues up to the root.
            this.SetIsChecked(state, false, true);
        }


        #endregion // IsChecked

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion // INotifyPropertyChanged Members

        #endregion
    }
}

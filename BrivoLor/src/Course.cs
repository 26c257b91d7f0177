/*
 * Holds one course record as an ordered list of CommonField objects, each with a value, a display
 * label, flags and optional validation, and handles its editing in a WinForms tree and its saving
 * to a database. The constructor builds a blank record, while init rebuilds the whole list from a
 * DataRow; Load fetches a row by rno and hands it to init. Tree and web events call SetFieldValue,
 * which unpacks dropped data and runs fieldMiddleWare, which can add derived fields such as
 * firstletter and year. SetFieldValue then applies each value and records it in LastInput and
 * TempSave. Save validates with checkFormat, stamps user and time, then runs insert or update on a
 * connection fetched once and cached. RestoreTemp writes values kept by TempSave back into the
 * fields.
 */
using CatcherEntity.common;
using CatcherEntity.model;
using Cara;
using Guodao;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace BrivoLor
{
    /// <summary>
    /// Entity
    /// </summary>
    public class Course:CatcherEntity.IEntity
    {
        /// <summary>
        /// 创建时的用户
        /// </summary>
        private string username = "";

        /// <summary>
        /// Cached database connection, null until insert or update first calls getConn, then reused
        /// for every later Save on this instance.
        /// </summary>
        private InterfaceConnection conn = null;

        /// <summary>
        /// 字段集合
        /// </summary>
        private List<CommonField> Fields = new List<CommonField>();

        /// <summary>
        /// 构造器
        /// </summary>
        public Course()
        {
            // Each constructed Course gets a fresh GUID string as its rno, so a new record already
            // has a key before its first insert.
            string rno = Guid.NewGuid().ToString();

            // The id starts at 0 with both trailing flags false; isNewRecord treats any id that is
            // not above 0 as unsaved, so Save inserts.
            Fields.Add(new CommonField("id", 0, null, false, false));
            // Here rno is built with both trailing flags true, while init builds it with the
            // fourth argument false.
            Fields.Add(new CommonField("rno", rno, "RNO",true,true));
            Fields.Add(new CommonField("coursename", "", "名称",true,true));
            // firstletter has no label and starts empty; fieldMiddleWare fills it from the first
            // Latin letter of coursename whenever coursename is set.
            Fields.Add(new CommonField("firstletter", "", null, true, false));
            Fields.Add(new CommonField("coursenamecn", "", "译名", true, true));
            Fields.Add(new CommonField("courseno", "", "编号" ,true,true));
            Fields.Add(new CommonField("teachingtime", "", "授时", true, true));
            // strtime must be exactly eight digits: "12345678" passes, while "1234567" or the
            // empty default fails, so Save refuses a new record until strtime is set.
            CommonField strtime = new CommonField("strtime", "", "时码", true, true);
            strtime.must_value = true;
            strtime.must_match_format = true;
            strtime.reg = new System.Text.RegularExpressions.Regex(@"^\d{8}$");
            Fields.Add(strtime);
            // year starts at 0, which cannot pass: if the empty test counts 0 as empty the
            // must_value check fails, and otherwise "0" fails the four-digit pattern.
            // fieldMiddleWare can fill it from teachingtime.
            CommonField year = new CommonField("year", 0, "年份",true,true);
            year.data_type = "int";
            year.must_value = true;
            year.must_match_format = true;
            year.reg = new System.Text.RegularExpressions.Regex(@"^\d{4}$");
            Fields.Add(year);
            // The default matches the last entry of the courselevel menu built in
            // setContextMenuStrip, so the menu can restore it.
            Fields.Add(new CommonField("courselevel", "不限", "级别" ,true,true));
            // As with courselevel, the default is the last entry of this field's context menu.
            CommonField bigcate = new CommonField("bigcate", "未分类", "分类",true,true);
            Fields.Add(bigcate);
            CommonField description= new CommonField("description", "", "简介" ,true,true);
            // Turning anti_invalid_char off makes SetFieldValue skip Operate.AntiInvalidChar for
            // the description, though covering writes still trim it.
            description.anti_invalid_char = false;
            Fields.Add(description);
            CommonField description_translate = new CommonField("description_translate", "", "中简",true,true);
            description_translate.anti_invalid_char = false;
            Fields.Add(description_translate);
            Fields.Add(new CommonField("instructor", "", "主讲",true,true));
            Fields.Add(new CommonField("coinstructor", "", "合讲",true,true));
            Fields.Add(new CommonField("assistant", "", "助教", true, true));
            // schoolid and depid default to 1 and are typed int; WebClickEvent sets them together
            // with a display string in showValue.
            CommonField schoolid = new CommonField("schoolid", 1, "学校", true, true);
            schoolid.data_type = "int";
            
            Fields.Add(schoolid);
            CommonField depid = new CommonField("depid", 1, "院系", true, true);
            depid.data_type = "int";
            Fields.Add(depid);
            CommonField depname = new CommonField("depname", "", "系名", true, true);
            Fields.Add(depname);
            Fields.Add(new CommonField("dbname", "", "专题", true, true));
            // category accepts only two to six digits: "01" and "123456" pass, while "1" or
            // "1234567" make checkFormat fail.
            CommonField category = new CommonField("category", "", "学科", true, true);
            category.must_value = true;
            category.must_match_format = true;
            category.reg = new System.Text.RegularExpressions.Regex(@"^\d{2,6}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            Fields.Add(category);
            // This flag is set here, but setDefaultProperties sets HideMainWhenDoubleClick again
            // for every field once the list is complete.
            CommonField hascloudphoto = new CommonField("hascloudphoto", 0, "云图", true, true);
            hascloudphoto.HideMainWhenDoubleClick = true;
            hascloudphoto.data_type = "int";
            Fields.Add(hascloudphoto);
            Fields.Add(new CommonField("lang", "", "语种",true,true));
            Fields.Add(new CommonField("memo", "", "备注",true,true));

            Fields.Add(new CommonField("refpage", "", "来源", true, true));
            // is_ap_rel is typed int and starts at 0.
            CommonField ap_rel = new CommonField("is_ap_rel", 0, "预关", true, true);
            ap_rel.data_type = "int";
            Fields.Add(ap_rel);
            Fields.Add(new CommonField("ap_category", "" , "预类" ,true,true));

            //创建人
            Fields.Add(new CommonField("cb_user", "", null, true, false));
            // The time fields start at new DateTime(), the smallest DateTime value; Save
            // overwrites cb_time on insert and edit_time on update through SetFieldValue.
            Fields.Add(new CommonField("cb_time", new DateTime(), null, true, false));
            //修改人
            Fields.Add(new CommonField("edit_user", "", null, true, false));
            Fields.Add(new CommonField("edit_time", new DateTime(), null, true, false));

            // Both passes walk Fields, so they must run after every field has been added; a field
            // added later would get no menu and keep its own flag.
            setContextMenuStrip();
            setDefaultProperties();

            // The component name is the key LastInput uses; SetFieldValue later records each
            // written value there.
            LastInput.initLastInput(GetComponentName());
        }

        /// <summary>
        /// 通过一行数据直接赋值
        /// </summary>
        /// <param name="dr"></param>
        public void init(System.Data.DataRow dr)
        {
            // The list is replaced, not refilled, so each field gets fresh flags and menus; a list
            // returned earlier by GetAllFields still holds the old fields.
            Fields = new List<CommonField>();

            // Every field below tests its own column, so a row holding only some columns still
            // yields the full field set, with the missing ones at the constructor's defaults.
            List<String> columns = CatcherEntity.common.DB.GetColumnNameList(dr, true);
            
            // id is stored as an int, so a row with an id above 0 makes isNewRecord false and the
            // next Save updates that row.
            if (columns.Contains("id"))
                Fields.Add(new CommonField("id", int.Parse(dr["id"].ToString()), null, false, false));
            else
                Fields.Add(new CommonField("id", 0, null, false, false));

            // The rno is trimmed; when the column is absent it becomes "", and update then refuses
            // to save with the RNO error.
            if (columns.Contains("rno"))
                Fields.Add(new CommonField("rno", dr["rno"].ToString().Trim(), "RNO",false,true));
            else
                Fields.Add(new CommonField("rno", "", "RNO",false,true));

            if (columns.Contains("coursename"))
                Fields.Add(new CommonField("coursename", dr["coursename"].ToString(), "名称",true,true));
            else
                Fields.Add(new CommonField("coursename", "", "名称",true,true));

            if (columns.Contains("firstletter"))
                Fields.Add(new CommonField("firstletter", dr["firstletter"].ToString(), null, true, false));
            else
                Fields.Add(new CommonField("firstletter", "", null, true, false));

            if (columns.Contains("coursenamecn"))
                Fields.Add(new CommonField("coursenamecn", dr["coursenamecn"].ToString(), "译名" , true, true));
            else
                Fields.Add(new CommonField("coursenamecn", "", "译名" , true, true));

            if (columns.Contains("courseno"))
                Fields.Add(new CommonField("courseno", dr["courseno"].ToString(), "编号",true,true));
            else
                Fields.Add(new CommonField("courseno", "", "编号",true,true));

            if (columns.Contains("teachingtime"))
                Fields.Add(new CommonField("teachingtime", dr["teachingtime"].ToString(), "授时",true,true));
            else
                Fields.Add(new CommonField("teachingtime", "", "授时",true,true));

            // When the row holds strtime, the value is copied as text and must still match the
            // eight-digit pattern on Save.
            if (columns.Contains("strtime"))
            {
                CommonField strtime = new CommonField("strtime", dr["strtime"].ToString(), "时码",true,true);
                strtime.must_value = true;
                strtime.must_match_format = true;
                strtime.reg = new System.Text.RegularExpressions.Regex(@"^\d{8}$");
                Fields.Add(strtime);
            }
            else
            {
                // Unlike the constructor's empty default, a missing strtime becomes "00000000",
                // which satisfies the eight-digit pattern.
                CommonField strtime = new CommonField("strtime", "00000000","时码",true,true);
                strtime.must_value = true;
                strtime.must_match_format = true;
                strtime.reg = new System.Text.RegularExpressions.Regex(@"^\d{8}$");
                Fields.Add(strtime);
            }

            if (columns.Contains("year"))
            {
                // int.TryParse writes 0 into year when the text does not parse (for example a
                // DBNull value, which gives ""), so such a row fails validation on Save.
                int year = 0;
                int.TryParse(dr["year"].ToString(), out year);
                CommonField year_field = new CommonField("year", year,"年份",true,true);
                year_field.data_type = "int";
                year_field.must_value = true;
                year_field.must_match_format = true;
                year_field.reg = new System.Text.RegularExpressions.Regex(@"^\d{4}$");
                Fields.Add(year_field);
            }
            else
            {
                CommonField year = new CommonField("year", 0, "年份",true,true);
                year.data_type = "int";
                year.must_value = true;
                year.must_match_format = true;
                year.reg = new System.Text.RegularExpressions.Regex(@"^\d{4}$");
                Fields.Add(year);
            }

            // A missing courselevel column gets the same default as the constructor.
            if (columns.Contains("courselevel"))
                Fields.Add(new CommonField("courselevel", dr["courselevel"].ToString(),"级别",true,true));
            else
                Fields.Add(new CommonField("courselevel", "不限","级别",true,true));

            if (columns.Contains("bigcate"))
                Fields.Add(new CommonField("bigcate", dr["bigcate"].ToString(),"分类",true,true));
            else
                Fields.Add(new CommonField("bigcate", "未分类","分类",true,true));

            // As in the constructor, both description fields skip invalid-character cleaning.
            if (columns.Contains("description"))
            {
                CommonField description = new CommonField("description", dr["description"].ToString(), "简介",true,true);
                description.anti_invalid_char = false;
                Fields.Add(description);
            }
            else
            {
                CommonField description = new CommonField("description", "", "简介",true,true);
                description.anti_invalid_char = false;
                Fields.Add(description);
            }

            if (columns.Contains("description_translate"))
            {
                CommonField description_translate = new CommonField("description_translate", dr["description_translate"].ToString(), "中简",true,true);
                description_translate.anti_invalid_char = false;
                Fields.Add(description_translate);
            }
            else
            {
                CommonField description_translate = new CommonField("description_translate", "", "中简",true,true);
                description_translate.anti_invalid_char = false;
                Fields.Add(description_translate);
            }

            if (columns.Contains("instructor"))
                Fields.Add(new CommonField("instructor", dr["instructor"].ToString(),"主讲",true,true));
            else
                Fields.Add(new CommonField("instructor", "","主讲",true,true));

            if (columns.Contains("coinstructor"))
                Fields.Add(new CommonField("coinstructor", dr["coinstructor"].ToString(),"合讲",true,true));
            else
                Fields.Add(new CommonField("coinstructor", "","合讲",true,true));

            if (columns.Contains("assistant"))
                Fields.Add(new CommonField("assistant", dr["assistant"].ToString(),"助教",true,true));
            else
                Fields.Add(new CommonField("assistant", "","助教",true,true));

            // When the column exists, int.TryParse overwrites schoolid with 0 if parsing fails, so
            // the initial 1 is kept only when the column is absent.
            if (columns.Contains("schoolid"))
            {
                int schoolid = 1;
                int.TryParse(dr["schoolid"].ToString(), out schoolid);
                CommonField schoolid_field = new CommonField("schoolid", schoolid,"学校",true,true);
                schoolid_field.data_type = "int";
                Fields.Add(schoolid_field);
            }
            else
            {
                CommonField schoolid = new CommonField("schoolid", 1,"学校",true,true);
                schoolid.data_type = "int";
                Fields.Add(schoolid);
            }

            // Same rule as schoolid: an unparseable depid becomes 0, and an absent column gives 1.
            if (columns.Contains("depid"))
            {
                int depid = 1;
                int.TryParse(dr["depid"].ToString(), out depid);
                CommonField depid_field = new CommonField("depid", depid,"院系",true,true);
                depid_field.data_type = "int";
                Fields.Add(depid_field);
            }
            else
            {
                CommonField depid = new CommonField("depid", 1,"院系",true,true);
                depid.data_type = "int";
                Fields.Add(depid);
            }

            if (columns.Contains("depname"))
            {
                CommonField depname = new CommonField("depname", dr["depname"].ToString(),"系名",true,true);
                Fields.Add(depname);
            }
            else
            {
                CommonField depname = new CommonField("depname", "","系名",true,true);
                Fields.Add(depname);
            }

            if (columns.Contains("dbname"))
                Fields.Add(new CommonField("dbname", dr["dbname"].ToString(),"专题",true,true));
            else
                Fields.Add(new CommonField("dbname", "","专题",true,true));

            // The row's category is copied unchecked; the two-to-six-digit rule applies only when
            // Save calls checkFormat.
            if (columns.Contains("category"))
            {
                CommonField category = new CommonField("category", dr["category"].ToString(),"学科",true,true);
                category.must_value = true;
                category.must_match_format = true;
                category.reg = new System.Text.RegularExpressions.Regex(@"^\d{2,6}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                Fields.Add(category);
            }
            else
            {
                CommonField category = new CommonField("category", "","学科",true,true);
                category.must_value = true;
                category.must_match_format = true;
                category.reg = new System.Text.RegularExpressions.Regex(@"^\d{2,6}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                Fields.Add(category);
            }

            // An unparseable hascloudphoto becomes 0 through int.TryParse.
            if (columns.Contains("hascloudphoto"))
            {
                int hascloudphoto = 0;
                int.TryParse(dr["hascloudphoto"].ToString(), out hascloudphoto);
                CommonField hascloudphoto_field = new CommonField("hascloudphoto", hascloudphoto,"云图",true,true);
                hascloudphoto_field.data_type = "int";
                hascloudphoto_field.HideMainWhenDoubleClick = true;
                Fields.Add(hascloudphoto_field);
            }
            else
            {
                CommonField hascloudphoto = new CommonField("hascloudphoto", 0,"云图",true,true);
                hascloudphoto.data_type = "int";
                hascloudphoto.HideMainWhenDoubleClick = true;
                Fields.Add(hascloudphoto);
            }
            if (columns.Contains("lang"))
                Fields.Add(new CommonField("lang", dr["lang"].ToString(),"语种",true,true));
            else
                Fields.Add(new CommonField("lang", "","语种",true,true));

            if (columns.Contains("memo"))
                Fields.Add(new CommonField("memo", dr["memo"].ToString(),"备注",true,true));
            else
                Fields.Add(new CommonField("memo", "","备注",true,true));
            
            if (columns.Contains("refpage"))
                Fields.Add(new CommonField("refpage", dr["refpage"].ToString(),"来源",true,true));
            else
                Fields.Add(new CommonField("refpage", "","来源",true,true));

            // An unparseable is_ap_rel becomes 0 as well.
            if (columns.Contains("is_ap_rel"))
            {
                int is_ap_rel = 0;
                int.TryParse(dr["is_ap_rel"].ToString(), out is_ap_rel);
                CommonField ap_rel = new CommonField("is_ap_rel", is_ap_rel,"预关",true,true);
                ap_rel.data_type = "int";
                Fields.Add(ap_rel);
            }
            else
            {
                CommonField ap_rel = new CommonField("is_ap_rel",0,"预关",true,true);
                ap_rel.data_type = "int";
                Fields.Add(ap_rel);
            }
            
            if (columns.Contains("ap_category"))
                Fields.Add(new CommonField("ap_category", dr["ap_category"].ToString(),"预类",true,true));
            else
                Fields.Add(new CommonField("ap_category", "","预类",true,true));

            //创建人
            Fields.Add(new CommonField("cb_user", columns.Contains("cb_user") ? dr["cb_user"].ToString() : "", null, true, false));
            // The times keep the row's raw object rather than text, so a DBNull column stays
            // DBNull in the field.
            Fields.Add(new CommonField("cb_time", columns.Contains("cb_time") ? dr["cb_time"] : new DateTime(), null, true, false));
            //修改人
            Fields.Add(new CommonField("edit_user", columns.Contains("edit_user") ? dr["edit_user"].ToString() : "", null, true, false));
            Fields.Add(new CommonField("edit_time", columns.Contains("edit_time") ? dr["edit_time"] : new DateTime(), null, true, false));

            // The same finishing steps as the constructor; menus must be rebuilt because the old
            // fields, and the menus attached to them, were dropped.
            setContextMenuStrip();
            setDefaultProperties();

            LastInput.initLastInput(GetComponentName());
        }

        /// <summary>
        /// 通过字段名查找该字段
        /// </summary>
        /// <param name="name">字段名</param>
        /// <returns></returns>
        private CommonField findField(string name)
        {
            // Matches names case-insensitively; Enumerable.First throws InvalidOperationException
            // when no field matches, whereas GetField returns null.
            return Fields.First(field => field.name.ToLower() == name.ToLower());
        }

        /// <summary>
        /// 设置右击菜单
        /// </summary>
        private void setContextMenuStrip()
        {
            // Each field gets its own new ContextMenuStrip: courselevel, bigcate and lang get a
            // list of choices whose handlers write the chosen text, and every other field gets a
            // single copy item.
            Fields.ForEach(f =>
                {
                    ContextMenuStrip cms = new ContextMenuStrip();

                    #region 添加菜单
                    switch (f.name.ToLower())
                    {
                        case "courselevel":
                            string[] courselevel_list = new string[] { "本科", "本科或研究生", "硕士生", "博士生", "高职", "留学预科", "高中","不限" };
                            for (int i = 0; i < courselevel_list.Length; i++)
                            {
                                string str = courselevel_list[i];
                                // The item text is the value written later, since the click
                                // handlers pass sender.ToString(), which for a ToolStripMenuItem
                                // returns its Text.
                                ToolStripMenuItem menu_item = new ToolStripMenuItem(str.Trim());
                                menu_item.Click += CourseLevelMenuItem_Click;
                                cms.Items.Add(menu_item);
                            }
                            break;
                        case "bigcate":
                            string[] bigcate_list = new string[] { "教学课程", "演讲讲座", "会议讲座", "职业培训","未分类" };
                            for (int i = 0; i < bigcate_list.Length; i++)
                            {
                                string str = bigcate_list[i];
                                ToolStripMenuItem menu_item = new ToolStripMenuItem(str.Trim());
                                menu_item.Click += BigcateMenuClick;
                                cms.Items.Add(menu_item);
                            }
                            break;
                        case "lang":
                            string[] lang_list = new string[] { "english", "chinese", "english-chinese", "chinese-english" };
                            for (int i = 0; i < lang_list.Length; i++)
                            {
                                string str = lang_list[i];
                                ToolStripMenuItem menu_item = new ToolStripMenuItem(str.Trim());
                                menu_item.Click += LangMenuClick;
                                cms.Items.Add(menu_item);
                            }
                            break;
                        default:
                            string[] copy_menu_list = new string[] { "复制内容" };
                            for (int i = 0; i < copy_menu_list.Length; i++)
                            {
                                string str = copy_menu_list[i];
                                ToolStripMenuItem menu_item = new ToolStripMenuItem(str.Trim());
                                menu_item.Click += CopyMenu_Click;
                                cms.Items.Add(menu_item);
                            }
                            break;
                    }
                    #endregion

                    // Stored on the field; RightClickNode attaches it to a tree node whose Name
                    // matches the field.
                    f.cms = cms;
                });
        }

        private void setDefaultProperties()
        {
            // Only hascloudphoto ends with HideMainWhenDoubleClick true; every other field is
            // reset to false, whatever was set before.
            Fields.ForEach(f =>
            {
                switch (f.name.ToLower())
                {
                    case "hascloudphoto":
                        f.HideMainWhenDoubleClick = true;
                        break;
                    default:
                        f.HideMainWhenDoubleClick = false;
                        break;
                }
            });
        }

        private void CopyMenu_Click(object sender, EventArgs e)
        {
            // Walks from the clicked item to its owning strip and then to SourceControl, the
            // control the menu was opened on, which is cast to a TreeView; the copied text is the
            // selected node's Text, not the stored field value.
            ToolStripMenuItem menu = (ToolStripMenuItem)sender;
            ContextMenuStrip cms = (ContextMenuStrip)menu.Owner;
            TreeView tv = (TreeView)cms.SourceControl;
            TreeNode node = tv.SelectedNode;
            string value = node.Text;
            Clipboard.SetData(DataFormats.StringFormat, value);
        }

        private void LangMenuClick(object sender, EventArgs e)
        {
            // The chosen item's text, such as "english-chinese", becomes the value; with an empty
            // fromEvent it goes through the default branch of fieldMiddleWare.
            SetFieldValue("lang", sender.ToString());
            refreshMain();
        }

        /// <summary>
        /// Sends a GET request to a fixed local address; any exception is swallowed, so the value
        /// written beforehand stands even when no listener answers.
        /// </summary>
        private void refreshMain()
        {
            try
            {
                using (System.Net.WebClient web = new System.Net.WebClient())
                {
                    web.DownloadString("http://localhost:3400/refresh");
                }
            }
            catch { }
        }

        private void BigcateMenuClick(object sender, EventArgs e)
        {
            SetFieldValue("bigcate",sender.ToString());
            refreshMain();
        }

        private void CourseLevelMenuItem_Click(object sender, EventArgs e)
        {
            SetFieldValue("courselevel", sender.ToString());
            refreshMain();
        }

        /// <summary>
        /// 获取对应的字段值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public object GetFieldValue(string fieldName)
        {
            // Lookup ignores case; an unknown name returns null, the same result as a field whose
            // value is null.
            CommonField field = Fields.FirstOrDefault(f => f.name.ToLower() == fieldName.ToLower());
            if (field != null)
            {
                return field.value;
            }

            return null;
        }

        /// <summary>
        /// 赋字段值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void SetFieldValue(string fieldName,object value)
        {
           // An empty fromEvent is neither "drop" nor "edit", so people fields get the new name
           // appended rather than replacing the list.
           SetFieldValue(fieldName, value, "");
        }

        /// <summary>
        /// 设置字段数值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <param name="fromEvent">是否由编辑或拖拽触发</param>
        public void SetFieldValue(string fieldName, object value, string fromEvent, string showValue=null)
        {
            // newVal starts as the given value and is replaced only for drops, so plain calls pass
            // their value through unchanged.
            object newVal = value; 
            string refpage = "";
            // For a drop, value is an IDataObject: its text is taken as the new value and
            // Operate.GetRefPage pulls a refpage from the same data; a null drop clears the value
            // to "".
            if (fromEvent == "drop")
            {
                if (value == null)
                {
                    newVal = "";
                }
                else
                {
                    IDataObject iData = (IDataObject)value;
                    refpage = Operate.GetRefPage(iData);
                    newVal = iData.GetData(System.Windows.Forms.DataFormats.StringFormat).ToString();
                }
            }

            if (fromEvent == "drop")
            {
                // Drops onto these fields return before anything is written, so neither the field
                // nor TempSave changes.
                string[] noSetFieldNames = new string[] { "rno", "dbname", "category", "schoolid", "depid", "refpage", "courselevel", "bigcate", "hascloudphoto" };
                if (noSetFieldNames.Contains(fieldName.ToLower())) return;
            }

            // One call can yield several entries: setting coursename to "intro" yields coursename
            // "intro" and firstletter "I".
            List<InsertFieldWithValue> fs = fieldMiddleWare(fieldName, newVal,fromEvent);
            if (refpage.IsNotEmpty())
            {
                // The refpage found in the dropped data is added after the middleware entries, so
                // it is applied in the same pass.
                fs.Add(new InsertFieldWithValue("refpage", refpage, true, false));
            }
            foreach (InsertFieldWithValue f in fs)
            {
                CommonField commonField = GetField(f.name);
                if (commonField != null)
                {
                    // A covering entry replaces the field's value; otherwise the entry is applied
                    // only when the field is still empty.
                    if (f.allowCover)
                    {
                        // String fields are trimmed and, unless anti_invalid_char is off, cleaned;
                        // values of other types are stored unchanged.
                        if (commonField.data_type == "string" && f.value != null)
                        {
                            f.value = f.value.ToString().Trim();
                            if (commonField.anti_invalid_char == true)
                            {
                                f.value = Operate.AntiInvalidChar(f.value.ToString());
                            }
                        }
                        commonField.value = f.value;
                        LastInput.SetValue(commonField.name.ToLower(), f.value.ToString());
                        // showValue goes only to the field that was asked for, never to derived
                        // fields such as firstletter or year.
                        if (showValue.IsNotEmpty() && commonField.name.ToLower() == fieldName.ToLower())
                        {
                            commonField.showValue = showValue;
                        }
                    }
                    else
                    {
                        // The fill-only branch writes nothing when the field already has a value,
                        // so such an entry cannot overwrite existing data.
                        if (Guodao.common.IsEmpty(commonField.value))
                        {
                            if (commonField.data_type == "string" && f.value != null)
                            {
                                // Unlike the covering branch, this one converts to text without
                                // trimming.
                                f.value = f.value.ToString();
                                if (commonField.anti_invalid_char == true)
                                {
                                    f.value = Operate.AntiInvalidChar(f.value.ToString());
                                }
                            }
                            commonField.value = f.value;
                            LastInput.SetValue(commonField.name, f.value);
                            if (showValue.IsNotEmpty() && commonField.name.ToLower() == fieldName.ToLower())
                            {
                                commonField.showValue = showValue;
                            }
                        }
                    }
                }
            }

            //更新到文件中备份
            TempSave.Save(this, GetComponentName());
        }

        /// <summary>
        /// 双击某个节点的事件
        /// </summary>
        /// <param name="node"></param>
        public void DoubleClickNode(TreeNode node)
        {
            // Double-clicking a node with no selection behind it does nothing.
            if (node == null)
            {
                return;
            }
            // The node's Name is matched, case-insensitively, against field names to choose the
            // action.
            switch (node.Name.ToLower())
            {
                case "rno":
                    // rno is copied to the clipboard rather than edited in place.
                    Clipboard.SetData(DataFormats.StringFormat, node.Text);
                    break;
                // These three fields do nothing on double-click; they are changed through their
                // context menus or web events.
                case "category":
                    break;
                case "courselevel":
                    break;
                case "bigcate":
                    break;
                case "instructor":
                case "coinstructor":
                case "assistant":
                case "coordinator":
                case "teachingteam":
                    {
                        string text = node.Text.Trim();
                        // A single name with no ";" opens the external teacher editor; text
                        // holding several names, such as "A; B", or ending an entry with "];" is
                        // edited inline, and one name can be chosen from the right-click menu
                        // instead.
                        if (text != "" && text.IndexOf("];") == -1 && text.IndexOf(";") == -1)
                        {
                            startupTeacherEditor(node, node.Text);
                        }
                        else
                        {
                            node.BeginEdit();
                        }
                    }
                    break;
                case "source":
                case "refpage":
                    try
                    {
                        if (node.Text != "")
                        {
                            // Only absolute http or https text becomes a URL, so other text is
                            // never launched; any error from Process.Start is swallowed.
                            string url = getWebUrl(node.Text);
                            if (url != null)
                            {
                                Process.Start(url);
                            }
                        }
                    }
                    catch
                    { 
                    }
                    break;
                case "hascloudphoto":
                    try
                    {
                        // The photo dialog is opened for the current rno; OK sets hascloudphoto to
                        // 1, and any exception, including a missing rno, is shown in a message
                        // box.
                        frmPhoto fp = new frmPhoto(GetField("rno").value.ToString());
                        if (fp.ShowDialog() == DialogResult.OK)
                        {
                            //表示有云图
                            SetFieldValue("hascloudphoto", 1);
                        }
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show(err.Message);
                    }
                    break;
                case "description":
                case "description_translate":
                    try
                    {
                        // Both texts start empty and are filled from their fields when present, so
                        // the dialog always receives both.
                        string description = "";
                        string description_translate = "";
                        CommonField cf = GetField("description");
                        if (cf != null && cf.value != null)
                        {
                            description = cf.value.ToString();
                        }
                        cf = GetField("description_translate");
                        if (cf != null && cf.value != null)
                        {
                            description_translate = cf.value.ToString();
                        }
                        frmDescription fd = new frmDescription(description, description_translate);
                        if (fd.ShowDialog() == DialogResult.OK)
                        {
                            // Both descriptions are written from the dialog even if only one was
                            // changed. These calls overwrite, so a text left blank clears its field.
                            SetFieldValue("description", fd.description);
                            SetFieldValue("description_translate", fd.description_translate);
                        }
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show(err.Message);
                    }
                    break;
                case "ap_category":
                    try
                    {
                        // Opens a fixed web page in the default handler; failures are ignored.
                        Process.Start("http://www.course-editor.example/edit/apcourse");
                    }
                    catch
                    {
                    }
                    break;
                default:
                    // Every field not named above is edited inline in the tree.
                    node.BeginEdit();
                    break;
            }
        }

        /// <summary>
        /// 取得网页地址(http/https)，否则返回null
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string getWebUrl(string text)
        {
            Uri uri;
            // The text is trimmed and must parse as an absolute URI: text under the http or https
            // scheme returns its AbsoluteUri, and a relative path or any other scheme returns
            // null.
            if (Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.AbsoluteUri;
            }
            return null;
        }

        /// <summary>
        /// 右击节点事件
        /// </summary>
        /// <param name="node"></param>
        public void RightClickNode(TreeNode node)
        {
            // Unlike the other fields, people fields get a menu built from the node's current text
            // each time, because their content changes with every edit.
            switch (node.Name.ToLower())
            {
                case "instructor":
                case "coinstructor":
                case "assistant":
                case "coordinator":
                case "teachingteam":
                    {
                        if (node.Text.Trim().IsNotEmpty())
                        {
                            ContextMenuStrip cms = new ContextMenuStrip();
                            // Each non-empty piece between ";" becomes one item: "A; [3,B]" gives
                            // the items "A" and "[3,B]", and each opens the teacher editor for
                            // that piece.
                            string[] items = node.Text.Trim().Split(';');
                            foreach (string item in items)
                            {
                                if (item.Trim().IsNotEmpty())
                                {
                                    ToolStripMenuItem menu_item = new ToolStripMenuItem(item.Trim());
                                    menu_item.Click += TeacherMenuItemClick;
                                    cms.Items.Add(menu_item);
                                }
                            }
                            // Empty text skips this assignment, so the node keeps whatever menu it
                            // had before.
                            node.ContextMenuStrip = cms;
                        }
                    }
                    break;
                default:
                    // Other fields reuse the strip built for them in setContextMenuStrip; if the
                    // field is unknown, the node's menu is left as it was.
                    CommonField cf = GetField(node.Name);
                    if (cf != null && cf.cms != null)
                    {
                        node.ContextMenuStrip = cf.cms;
                    }
                    break;
            }
        }

        /// <summary>
        /// args are positional: event name, value, then the text to show; missing positions stay
        /// "", and an unknown event name does nothing.
        /// </summary>
        public void WebClickEvent(string[] args)
        {
            string event_name = "";
            string value = "";
            string showValue = "";
            if (args.Length >= 1)
            {
                event_name = args[0];
            }
            if (args.Length >= 2)
            {
                value = args[1];
            }
            if (args.Length >= 3)
            {
                showValue = args[2];
            }
            switch (event_name)
            {
                case "school":
                    int schoolid = 1;
                    // int.TryParse writes 0 when value does not parse, so the initial 1 is
                    // replaced; value "7" with showValue "Law" stores 7 and shows "7,Law".
                    int.TryParse(value, out schoolid);
                    SetFieldValue("schoolid", schoolid,"web" ,string.Format("{0},{1}", schoolid, showValue));
                    break;
                case "dep":
                    int depid = 1;
                    int.TryParse(value, out depid);
                    SetFieldValue("depid", depid, "web" ,string.Format("{0},{1}", depid, showValue));
                    break;
                case "dbname":
                    // These three pass the text through the middleware's default branch as
                    // covering writes marked "web".
                    SetFieldValue("dbname", value, "web");
                    break;
                case "category":
                    SetFieldValue("category", value, "web");
                    break;
                case "apcategory":
                    SetFieldValue("ap_category", value, "web");
                    break;
            }
        }

        public void Load(string identifier)
        {
            // The row is looked up by rno; a null result leaves the current fields untouched.
            System.Data.DataRow dr = DB.GetCourseByRno(identifier);
            if (dr != null)
                init(dr);
        }

        /// <summary>
        /// 获取组件名
        /// </summary>
        /// <returns></returns>
        public string GetComponentName()
        {
            // This constant is also the key under which LastInput and TempSave store data for this
            // component.
            return "BrivoLor";
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        public string GetComponentVersion()
        {
            string version;
            try
            {
                // Reads a text file next to the executable; any read error yields the fallback
                // string.
                version = System.IO.File.ReadAllText(System.AppDomain.CurrentDomain.BaseDirectory + "\\BrivoLorVersion.txt");
            }
            catch
            {
                version = "unkown";
            }
            return version;
        }

        /// <summary>
        /// 获取所有字段
        /// </summary>
        /// <returns></returns>
        public List<CommonField> GetAllFields()
        {
            // Returns the live list, not a copy, so a caller's changes to it alter this record
            // until init replaces the list.
            return Fields;
        }

        private void TeacherMenuItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menu = (ToolStripMenuItem)sender;
            ContextMenuStrip cms = (ContextMenuStrip)menu.Owner;
            TreeView tv = (TreeView)cms.SourceControl;
            // The node used is the tree's selected node; the clicked item's text names the single
            // teacher to resolve.
            TreeNode node = tv.SelectedNode;

            startupTeacherEditor(node, sender.ToString());
        }

        /// <summary>
        /// 字段的预处理
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private List<CatcherEntity.model.InsertFieldWithValue> fieldMiddleWare(string fieldName, object value,string fromEvent)
        {
            //正则验证项目
            System.Text.RegularExpressions.Regex firstLetterMatch = new System.Text.RegularExpressions.Regex(@"[a-z]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Matches the first run of four digits anywhere in the text, which is then checked as
            // a year.
            System.Text.RegularExpressions.Regex timeMatch = new System.Text.RegularExpressions.Regex(@"\d{4}");

            List<InsertFieldWithValue> fs = new List<InsertFieldWithValue>();
            switch (fieldName.ToLower())
            {
                case "coursename":
                    // firstletter is the first Latin letter, upper-cased: "3d modeling" gives "D";
                    // a name with no Latin letter leaves firstletter unchanged.
                    fs.Add(new InsertFieldWithValue(fieldName, value,false,true));
                    if (firstLetterMatch.IsMatch(value.ToString()))
                    {
                        string letter = firstLetterMatch.Match(value.ToString()).Value.ToUpper();
                        fs.Add(new InsertFieldWithValue("firstletter", letter, true, true));
                    }
                    break;
                case "teachingtime":
                    fs.Add(new InsertFieldWithValue(fieldName, value, false, true));
                    //从授时提取年份
                    if (timeMatch.IsMatch(value.ToString()))
                    {
                        string time_str = timeMatch.Match(value.ToString()).Value;
                        int time_int = 0;
                        if (int.TryParse(time_str, out time_int))
                        {
                            // The year is used only between 1971 and five years past the current
                            // year: "Fall 2015" sets 2015, while "1960s" gives 1960 and is
                            // dropped; "12345" gives "1234", also dropped.
                            if (time_int > 1970 && time_int < DateTime.Now.Year + 6)
                            {
                                fs.Add(new InsertFieldWithValue("year", time_int, true, true));
                            }
                        }
                    }
                    break;
                case "instructor":
                case "coinstructor":
                case "assistant":
                case "teachingteam":
                case "coordinator":
                    // With existing names, "edit" replaces the whole text, while any other source
                    // appends: "A" plus "B" becomes "A; B"; an empty field takes the trimmed
                    // value.
                    object names = GetFieldValue(fieldName);
                    if (Guodao.common.IsNotEmpty(names))
                    {
                        //如果是修改
                        if (fromEvent == "edit")
                        {
                            names = value.ToString();
                        }
                        //如果是添加
                        else
                        {
                            names = names + "; " + value.ToString();
                        }
                    }
                    else
                    {
                        names = value.ToString().Trim();
                    }
                    fs.Add(new InsertFieldWithValue(fieldName, names, false, true));
                    break;
                default:
                    // All other fields pass through as a single entry for the same field.
                    fs.Add(new InsertFieldWithValue(fieldName, value,false,true));
                    break;
            }
            return fs;
        }

        /// <summary>
        /// 获取可展示的字段
        /// </summary>
        /// <returns></returns>
        public List<CommonField> ShowableFields()
        {
            // Keeps list order, so fields appear in the order they were added.
            return Fields.Filter(f => f.allowShow == true).ToList();
        }

        #region 入数据库的操作
        /// <summary>
        /// Returns "" on success, otherwise an error text; a validation failure reads as the
        /// field's short_name in parentheses followed by the message.
        /// </summary>
        public string Save()
        {
            //域检查
            var check = checkFormat();
            if (check.Key != "")
            {
                return String.Format("({0}){1}", check.Key, check.Value);
            }

            // The user and time stamps go through SetFieldValue, so they are also kept by
            // TempSave, and they are written only after validation passes.
            if (isNewRecord())
            {
                SetFieldValue("cb_user", username);
                SetFieldValue("cb_time", DateTime.Now);
                return insert();
            }
            else
            {
                SetFieldValue("edit_user", username);
                SetFieldValue("edit_time", DateTime.Now);
                return update();
            }
        }

        /// <summary>
        /// Stops at the first failing field in list order and returns its short_name and a message;
        /// the pair ("", "") means every field passed.
        /// </summary>
        private KeyValuePair<string, string> checkFormat()
        {
            foreach (CommonField f in Fields)
            {
                if (f.must_value == true)
                {
                    if (Guodao.common.IsEmpty(f.value))
                    {
                        return new KeyValuePair<string, string>(f.short_name, "字段必须有值");
                    }
                }

                if (f.must_match_format == true)
                {
                    if (Guodao.common.IsEmpty(f.value))
                    {
                        return new KeyValuePair<string, string>(f.short_name, "字段值必须符合规则");
                    }
                    // A field marked for format checking but with no pattern fails, rather than
                    // passing unchecked.
                    if (f.reg == null)
                    {
                        return new KeyValuePair<string, string>(f.short_name, "字段的检查规则不正确 ");
                    }
                    if (!f.reg.IsMatch(f.value.ToString()))
                    {
                        return new KeyValuePair<string, string>(f.short_name, String.Format("字段值不符合规则({0})", f.reg.ToString()));
                    }
                }
            }

            return new KeyValuePair<string, string>("", "");
        }

        public void SetUserName(string username)
        {
            this.username = username;
        }

        /// <summary>
        /// A null id counts as "0", so the record is new; an id that does not parse, or no id field
        /// at all, returns false and Save takes the update path.
        /// </summary>
        private bool isNewRecord()
        {
            CommonField cf = GetField("id");
            if (cf != null)
            {
                string idStr = cf.value == null ? "0" : cf.value.ToString();
                int id = 0;
                if (int.TryParse(idStr, out id))
                {
                    return !(id > 0);
                }
            }
            return false;
        }

        private InterfaceConnection getConn()
        {
            if (conn != null)
            {
                return conn;
            }
            // The connection is requested by name from the database helper and kept in conn; if it
            // comes back null, the next call asks again.
            conn = CatcherEntity.common.DB.getConnection("ixneren-course");
            return conn;
        }

        private string insert()
        {
            if (getConn() == null)
            {
                return "未获取数据库连接";
            }
            // Only fields with a value are inserted, so columns left empty get the table's
            // defaults; with coursename and year filled the statement reads "insert into course
            // set coursename=?coursename,year=?year".
            List<CommonField> fs = Fields.Filter(f => f.allowEdit == true && Guodao.common.IsNotEmpty(f.value)).ToList();

            object rno = GetFieldValue("rno");
            // A fresh GUID is made here only for the course_changed row when the record has no
            // rno.
            if (Guodao.common.IsEmpty(rno))
            {
                rno = Guid.NewGuid().ToString();
            }

            string sql = string.Format("insert into course set {0}", fs.Map<CommonField, string>(f => f.name + "=?" + f.name).Join(","));
            Debug.WriteLine("执行语句：" + sql);
            fs.ForEach(f =>
            {
                Debug.WriteLine(string.Format("{0}={1}", f.name, f.value));
            });
            // Parameter values are passed in the same order as the fields that built the
            // statement.
            conn.Update(sql, fs.Map(f => f.value).ToArray());

            // LAST_INSERT_ID is read on the same connection; writing it back into id makes the
            // next Save an update.
            object id = conn.GetScalar("SELECT LAST_INSERT_ID()", new object[] { });
            if (id != null)
            {
                SetFieldValue("id", int.Parse(id.ToString()));
            }

            try
            {
                // "insert ignore" skips an rno already listed; any other error here is swallowed
                // so the insert still reports success.
                conn.Update("insert ignore into course_changed (rno) values (?rno)", new object[] { rno });
            }
            catch (Exception)
            { 
            
            }

            return "";
        }

        private string update()
        {
            InterfaceConnection conn = getConn();
            if (conn == null)
            {
                return "未获取数据库连接";
            }
            // Unlike insert, empty fields are included, so a cleared value is written to the row
            // instead of being left as it was.
            List<CommonField> fs = Fields.Filter(f => f.allowEdit == true).ToList();
            
            //修改不能更新rno
            object rno = GetFieldValue("rno");
            // rno is taken out of the set list but used in the where clause, so its value is
            // appended after all field values.
            fs = fs.Filter(f=>f.name != "rno").ToList();
            
            if (Guodao.common.IsNotEmpty(rno))
            {
                string sql = "update course set " + fs.Map<CommonField, string>(f => f.name + "=?" + f.name).Join(",") + " where rno=?rno";
                Debug.WriteLine("执行语句："+sql);
                List<object> values = fs.Map(f => f.value).ToList();
                values.Add(rno);
                conn.Update(sql,values.ToArray());
                conn.Update("insert ignore into course_changed (rno) values (?rno)", new object[] { rno });
                return "";
            }
            else
            {
                // Without an rno there is no row to match, so nothing is written and this message
                // is returned.
                return "RNO不能为空";
            }
        }
        #endregion

        #region 通用部分
        /// <summary>
        /// 启动进程
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        private void startupTeacherEditor(TreeNode node, string name)
        {
            // A name tagged as "[12,X]" sends " id 12" to the editor, while a plain name "X" sends
            // " name X", each after the current user name or "".
            System.Text.RegularExpressions.Regex teacherMatch = new System.Text.RegularExpressions.Regex(@"\[(?<id>\d+),(?<name>[^\]]+)\]");
            string userInfo = username;
            if (StringExtension.IsEmpty( userInfo))
            {
                userInfo = "";
            }
            if (teacherMatch.IsMatch(name))
            {
                userInfo += " id " + teacherMatch.Match(name).Groups["id"].Value;
            }
            else
            {
                userInfo += " name " + name;
            }
            // The editor runs as a separate process and the UI thread blocks until it exits; an
            // exit code above 0 is read as the chosen teacher's id.
            Process prcs = Process.Start(System.Windows.Forms.Application.StartupPath + "\\..\\metelconsole\\teachercatcher.exe", userInfo);
            //等待进程结束，实现模态对话框
            prcs.WaitForExit();
            int resultCode = prcs.ExitCode;
            prcs.Dispose();
            if (resultCode > 0)
            {
                CatcherEntity.model.Teacher t = CatcherEntity.common.Teacher.GetTeacherById(resultCode);
                if (t != null)
                {
                    //需要替换的名字
                    string oldName = node.Text;
                    // Every occurrence of the name in the node text is replaced by the tag: node
                    // "A; B", name "B" and teacher 5 named "B" give "A; [5,B]".
                    string newName = oldName.Replace(name, string.Format("[{0},{1}]", t.id, t.name));
                    // "edit" makes fieldMiddleWare replace the whole list with the new text
                    // instead of appending it.
                    SetFieldValue(node.Name, newName, "edit");
                    refreshMain();
                }
            }
        }

        /// <summary>
        /// 获取指定的字段
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public CommonField GetField(string fieldName)
        {
            // A case-insensitive linear search that returns null for an unknown name, so callers
            // check for null.
            foreach (CommonField cf in Fields)
            {
                if (cf.name.ToLower() == fieldName.ToLower())
                {
                    return cf;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// 恢复临时数据
        /// </summary>
        public void RestoreTemp()
        {
            // Reads the key/value pairs saved by TempSave under this component's name; null means
            // there is nothing to restore.
            List<KeyValuePair<string,string>> kvs = TempSave.Read(GetComponentName());
            if (kvs == null)
            {
                return;
            }
            Fields.ForEach(f =>
                {
                    foreach (KeyValuePair<string, string> kv in kvs)
                    {
                        // Keys are matched ignoring case, and every matching pair is applied in
                        // order, so a later duplicate key wins.
                        if (kv.Key.ToLower() == f.name.ToLower())
                        {
                            if (f.data_type == "int" && kv.Value.IsNotEmpty())
                            {
                                // A value that does not parse leaves the field as it is.
                                int intValue;
                                if (int.TryParse(kv.Value, out intValue))
                                {
                                    f.value = intValue;
                                }
                            }
                            else
                            {
                                // Empty saved values are skipped so they never clear a field;
                                // fields not typed int, the time fields among them, receive the
                                // saved text as a string.
                                if (kv.Value.IsNotEmpty())
                                {
                                    f.value = kv.Value;
                                }
                            }
                        }
                    }
                });
        }
    }
}

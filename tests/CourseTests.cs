/*
 * Drives Course only through IEntity, as a host would, against the live database and files under
 * ApplicationData. Helpers build a one-node tree for a field, open a node's context menu and click
 * an item, answer a modal dialog from Application.Idle once it opens, and build drag data with
 * both text and an HTML fragment carrying a SourceURL. Tests share state on disk and in the
 * database: the draft, the last-input files, teacher 7 and port 3400. They therefore depend on
 * running one at a time, with that port free.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrivoLor;
using CatcherEntity;
using CatcherEntity.common;
using Xunit;

/// <summary>
/// 每个测试都像宿主那样通过 IEntity 使用 Course，数据库由 db/start 启动，选择教师程序在 out/metelconsole
/// </summary>
public class CourseTests
{
    static readonly string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    /// <summary>
    /// Builds a one-node tree keyed by the field name, with the current value as text, and selects
    /// the node. The course finds the field through the node's Name, and the menu through its
    /// TreeView.
    /// </summary>
    static TreeNode node(IEntity course, string name)
    {
        TreeView tv = new TreeView();
        TreeNode n = tv.Nodes.Add(name, Convert.ToString(course.GetFieldValue(name)));
        tv.SelectedNode = n;
        return n;
    }

    // 像宿主那样右击节点，显示它的菜单，再点其中一项
    static void pick(IEntity course, TreeNode n, string item)
    {
        course.RightClickNode(n);
        // The menu's SourceControl is set to the node's tree before clicking, as the example host
        // does, because the menu handlers use it to find the node.
        typeof(ContextMenuStrip).GetMethod("SetSourceControl", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(n.ContextMenuStrip, new object[] { n.TreeView });
        n.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
    }

    // 对话框出现后填写它，再点确定
    static void whenShown<T>(Action<T> fill) where T : Form
    {
        // The handler removes itself on the first idle tick that finds an open form of type T, so
        // it answers one dialog only. It must be registered before the call that opens the dialog,
        // whose message loop raises Idle.
        EventHandler idle = null;
        idle = (s, e) =>
        {
            T form = Application.OpenForms.OfType<T>().FirstOrDefault();
            if (form == null) return;
            Application.Idle -= idle;
            fill(form);
            form.Controls.OfType<Button>().First(b => b.Text == "确定").PerformClick();
        };
        Application.Idle += idle;
    }

    static IDataObject drop(string text, string url)
    {
        DataObject data = new DataObject();
        data.SetData(DataFormats.StringFormat, text);
        // The HTML clipboard format names the source page in a SourceURL header line; the drop
        // test expects that URL to reach the refpage field.
        data.SetData(DataFormats.Html, new MemoryStream(Encoding.UTF8.GetBytes("Version:0.9\r\nSourceURL:" + url + "\r\n<html><body>" + text + "</body></html>")));
        return data;
    }

    /// <summary>
    /// Builds a course that passes every save rule: a name, an eight-digit strtime, a teaching time
    /// whose year is four digits, and a category of two to six digits.
    /// </summary>
    static IEntity valid()
    {
        IEntity c = new Course();
        c.SetFieldValue("coursename", "Test Course", "edit", null);
        c.SetFieldValue("teachingtime", "Fall 2024", "edit", null);
        c.SetFieldValue("strtime", "20240901", "edit", null);
        c.WebClickEvent(new[] { "category", "0701" });
        return c;
    }

    static void addTeacher()
    {
        // "replace into" inserts or overwrites teacher 7, so tests can call this repeatedly.
        DB.getConnection("ixneren-course").Update("replace into teacher (id, name) values (?id, ?name)", new object[] { 7, "测试教师" });
    }

    [Fact]
    public void NewCourse_HasDefaultsAndRestoresTheDraft()
    {
        // Deletes the draft so the first course starts fresh. The edits below then write a new
        // draft, which the next course restores.
        System.IO.File.Delete(Path.Combine(appData, "BrivoLor", "save.temp.json"));
        IEntity first = new Course();
        first.RestoreTemp();
        Assert.Equal("不限", first.GetFieldValue("courselevel"));
        Assert.NotEqual(first.GetFieldValue("rno"), new Course().GetFieldValue("rno"));

        first.SetFieldValue("teachingtime", "Spring 2023", "edit", null);
        first.SetFieldValue("courselevel", "", "edit", null);
        IEntity next = new Course();
        next.RestoreTemp();
        Assert.Equal(first.GetFieldValue("rno"), next.GetFieldValue("rno"));
        // The year derived from "Spring 2023" comes back with the draft, and the emptied course
        // level falls back to its default.
        Assert.Equal(2023, next.GetFieldValue("year"));
        Assert.Equal("不限", next.GetFieldValue("courselevel"));
    }

    [Fact]
    public void Edit_DerivesFieldsCleansBlanksAndKeepsLastInputAndDraft()
    {
        IEntity c = new Course();
        // Tabs become spaces and outer blanks are trimmed. The first letter skips the leading
        // digit, giving "D" for "3d modelling".
        c.SetFieldValue("coursename", " 3d\tmodelling ", "edit", null);
        c.SetFieldValue("description", " a\r\nb ", "edit", null);
        Assert.Equal("3d modelling", c.GetFieldValue("coursename"));
        Assert.Equal("D", c.GetFieldValue("firstletter"));
        Assert.Equal("a\r\nb", c.GetFieldValue("description"));
        Assert.Equal("3d modelling", LastInput.GetValue("coursename")[0]);
        Assert.Contains(TempSave.Read("BrivoLor"), kv => kv.Key == "coursename" && kv.Value == "3d modelling");
    }

    [Fact]
    public void Edit_YearOnlyFrom1971ToFiveYearsAheadAndTeachersAppendExceptOnEdit()
    {
        IEntity c = new Course();
        int last = DateTime.Now.Year + 5;
        // Years outside 1971 to five years ahead give 0, and both ends of the range are accepted.
        // With the current year 2025, for example, 2030 is kept and 2031 gives 0.
        c.SetFieldValue("teachingtime", "Fall 1970", "edit", null);
        c.SetFieldValue("teachingtime", "Fall " + (last + 1), "edit", null);
        Assert.Equal(0, c.GetFieldValue("year"));
        c.SetFieldValue("teachingtime", "Fall 1971", "edit", null);
        Assert.Equal(1971, c.GetFieldValue("year"));
        c.SetFieldValue("teachingtime", "Fall " + last, "edit", null);
        Assert.Equal(last, c.GetFieldValue("year"));

        // An edit replaces the instructor text, while a web-sourced value is appended after "; ".
        c.SetFieldValue("instructor", "A", "edit", null);
        c.SetFieldValue("instructor", "B", "edit", null);
        c.SetFieldValue("instructor", "C", "web", null);
        Assert.Equal("B; C", c.GetFieldValue("instructor"));
    }

    [Fact]
    public void Drop_StoresTextAndRefpageAndRefusesListedFields()
    {
        IEntity c = new Course();
        c.SetFieldValue("instructor", drop("Smith", "http://a.example/x"), "drop", null);
        c.SetFieldValue("instructor", drop("Lee", "http://b.example/y"), "drop", null);
        // The category field refuses drops, so it stays empty.
        c.SetFieldValue("category", drop("0701", "http://a.example/x"), "drop", null);
        Assert.Equal("Smith; Lee", c.GetFieldValue("instructor"));
        Assert.Equal("http://a.example/x", c.GetFieldValue("refpage"));
        Assert.Equal("", c.GetFieldValue("category"));
    }

    /// <summary>
    /// Counts the refresh requests the test listener receives. It is incremented from listener
    /// threads, hence Interlocked.
    /// </summary>
    static int refreshes;

    /// <summary>
    /// Follows the same accept-and-rearm loop as the host, and any exception, including the one
    /// after disposal, ends it.
    /// </summary>
    static void answer(IAsyncResult ar)
    {
        HttpListener host = (HttpListener)ar.AsyncState;
        try
        {
            HttpListenerContext ctx = host.EndGetContext(ar);
            if (ctx.Request.Url.AbsolutePath == "/refresh") Interlocked.Increment(ref refreshes);
            ctx.Response.Close();
            host.BeginGetContext(answer, host);
        }
        catch (Exception) { }
    }

    [Fact]
    public void Menus_PickValuesCopyTextAndAskTheHostToRefresh()
    {
        IEntity c = new Course();
        using (HttpListener host = new HttpListener())
        {
            // Takes the port the course calls after a menu choice; each of the three picks is
            // expected to send exactly one /refresh request.
            host.Prefixes.Add("http://localhost:3400/");
            host.Start();
            host.BeginGetContext(answer, host);
            refreshes = 0;
            pick(c, node(c, "courselevel"), "博士生");
            pick(c, node(c, "bigcate"), "演讲讲座");
            pick(c, node(c, "lang"), "english-chinese");
            Assert.Equal(3, refreshes);
        }
        Assert.Equal("博士生", c.GetFieldValue("courselevel"));
        Assert.Equal("演讲讲座", c.GetFieldValue("bigcate"));
        Assert.Equal("english-chinese", c.GetFieldValue("lang"));

        c.SetFieldValue("coursename", "Copied", "edit", null);
        pick(c, node(c, "coursename"), "复制内容");
        Assert.Equal("Copied", Clipboard.GetText());
    }

    [Fact]
    public void WebEvents_SetFieldsAndShowIdWithName()
    {
        IEntity c = new Course();
        // school and dep events carry an id and then a name. The field stores the id as a number
        // and shows "id,name", while apcategory sets the ap_category field.
        c.WebClickEvent(new[] { "school", "3", "MIT" });
        c.WebClickEvent(new[] { "dep", "5", "物理系" });
        c.WebClickEvent(new[] { "dbname", "公开课" });
        c.WebClickEvent(new[] { "category", "0701" });
        c.WebClickEvent(new[] { "apcategory", "ap1" });
        Assert.Equal(3, c.GetFieldValue("schoolid"));
        Assert.Equal("3,MIT", c.GetField("schoolid").showValue);
        Assert.Equal(5, c.GetFieldValue("depid"));
        Assert.Equal("5,物理系", c.GetField("depid").showValue);
        Assert.Equal("公开课", c.GetFieldValue("dbname"));
        Assert.Equal("0701", c.GetFieldValue("category"));
        Assert.Equal("ap1", c.GetFieldValue("ap_category"));
    }

    [Fact]
    public void DoubleClick_CopiesTheRno()
    {
        IEntity c = new Course();
        c.DoubleClickNode(node(c, "rno"));
        Assert.Equal(c.GetFieldValue("rno"), Clipboard.GetText());
    }

    [Fact]
    public void DoubleClick_DescriptionDialogSetsBothDescriptions()
    {
        IEntity c = new Course();
        // Must be registered before DoubleClickNode, which opens the dialog and returns only after
        // the idle handler has clicked OK.
        whenShown<frmDescription>(f =>
        {
            TextBox[] boxes = f.Controls.OfType<TextBox>().ToArray();
            // Outer blanks are trimmed from the description, but the inner line break is kept.
            boxes[0].Text = " 简介\r\n第二行 ";
            boxes[1].Text = "translated";
        });
        c.DoubleClickNode(node(c, "description"));
        Assert.Equal("简介\r\n第二行", c.GetFieldValue("description"));
        Assert.Equal("translated", c.GetFieldValue("description_translate"));
    }

    [Fact]
    public void DoubleClick_PhotoDialogStoresThePhotoAndSetsTheFlag()
    {
        IEntity c = new Course();
        // Any image, even 8x8, is enough for OK to write <rno>.jpg, after which the course sets
        // hascloudphoto to 1.
        whenShown<frmPhoto>(f => f.Controls.OfType<PictureBox>().First().Image = new Bitmap(8, 8));
        c.DoubleClickNode(node(c, "hascloudphoto"));
        Assert.Equal(1, c.GetFieldValue("hascloudphoto"));
        Assert.True(System.IO.File.Exists(Path.Combine(appData, "BrivoLor", "photo", c.GetFieldValue("rno") + ".jpg")));
    }

    [Fact]
    public void Teacher_NameBecomesIdAndNameThroughThePicker()
    {
        addTeacher();
        IEntity c = new Course();
        c.SetFieldValue("instructor", "测试教师", "edit", null);
        // The teacher picker looks up the typed name and returns the teacher's id as its exit
        // code. Here 7 turns the text into "[7,测试教师]". On coinstructor, the teacher's menu item
        // replaces only the matching name in the "; " list.
        c.DoubleClickNode(node(c, "instructor"));
        Assert.Equal("[7,测试教师]", c.GetFieldValue("instructor"));

        c.SetFieldValue("coinstructor", "Lee; 测试教师", "edit", null);
        pick(c, node(c, "coinstructor"), "测试教师");
        Assert.Equal("Lee; [7,测试教师]", c.GetFieldValue("coinstructor"));
    }

    [Fact]
    public void Save_ReturnsTheFirstFailingRule()
    {
        IEntity c = new Course();
        // Save returns only the first failing rule, so each step fixes one field to reach the
        // next. strtime must exist and have eight digits, year must have four (2024 from "2024"),
        // and category must have two to six digits ("7" fails).
        Assert.Equal("(时码)字段必须有值", c.Save());
        c.SetFieldValue("strtime", "2024", "edit", null);
        Assert.Equal(@"(时码)字段值不符合规则(^\d{8}$)", c.Save());
        c.SetFieldValue("strtime", "20240901", "edit", null);
        Assert.Equal(@"(年份)字段值不符合规则(^\d{4}$)", c.Save());
        c.SetFieldValue("teachingtime", "2024", "edit", null);
        Assert.Equal("(学科)字段必须有值", c.Save());
        c.WebClickEvent(new[] { "category", "7" });
        Assert.Equal(@"(学科)字段值不符合规则(^\d{2,6}$)", c.Save());

        c.WebClickEvent(new[] { "category", "0701" });
        string host = Environment.GetEnvironmentVariable("CARA_HOST");
        // Pointing CARA_HOST at an address where the connection fails makes Save report that no
        // connection was obtained. The finally block restores the variable for the other tests.
        Environment.SetEnvironmentVariable("CARA_HOST", "127.0.0.2");
        try
        {
            Assert.Equal("未获取数据库连接", c.Save());
        }
        finally
        {
            Environment.SetEnvironmentVariable("CARA_HOST", host);
        }
    }

    [Fact]
    public void Save_InsertsANewCourseThenUpdatesItByRno()
    {
        IEntity c = valid();
        c.SetUserName("tester");
        // The first save inserts the row, records the creator and date, copies the new database id
        // back into the course and writes a course_changed row. The second save updates the row
        // with the same rno, so the count stays at 1.
        Assert.Equal("", c.Save());
        string rno = (string)c.GetFieldValue("rno");
        DataRow row = DB.GetCourseByRno(rno);
        Assert.Equal("tester", row["cb_user"]);
        Assert.Equal(DateTime.Now.Date, ((DateTime)row["cb_time"]).Date);
        Assert.Equal(row["id"].ToString(), c.GetFieldValue("id").ToString());
        Assert.NotNull(DB.getConnection("ixneren-course").GetOne("select * from course_changed where rno=?rno", new object[] { rno }));

        c.SetFieldValue("coursenamecn", "测试课程", "edit", null);
        Assert.Equal("", c.Save());
        row = DB.GetCourseByRno(rno);
        Assert.Equal("测试课程", row["coursenamecn"]);
        Assert.Equal("tester", row["edit_user"]);
        Assert.Equal(1L, Convert.ToInt64(DB.getConnection("ixneren-course").GetScalar("select count(*) from course where rno=?rno", new object[] { rno })));
    }

    [Fact]
    public void Load_ReadsTheCourseAndSavesItsChanges()
    {
        IEntity saved = valid();
        Assert.Equal("", saved.Save());
        string rno = (string)saved.GetFieldValue("rno");

        IEntity c = new Course();
        c.SetUserName("editor");
        // Loading by rno fills a fresh course, and saving after an edit records the loading user
        // as editor.
        c.Load(rno);
        Assert.Equal("Test Course", c.GetFieldValue("coursename"));
        Assert.Equal(2024, c.GetFieldValue("year"));
        c.SetFieldValue("memo", "备注", "edit", null);
        Assert.Equal("", c.Save());
        DataRow row = DB.GetCourseByRno(rno);
        Assert.Equal("备注", row["memo"]);
        Assert.Equal("editor", row["edit_user"]);
        Assert.Equal(DateTime.Now.Date, ((DateTime)row["edit_time"]).Date);
    }

    [Fact]
    public void Init_GivesMissingColumnsTheirDefaults()
    {
        DataTable t = new DataTable();
        t.Columns.Add("RNO");
        t.Columns.Add("coursename");
        t.Rows.Add("r1", "x");
        Course c = new Course();
        // The column RNO fills rno, and fields whose columns are absent take their defaults: eight
        // zeros for strtime, 不限 for the level, 1 for schoolid and an empty cb_user.
        c.init(t.Rows[0]);
        Assert.Equal("r1", c.GetFieldValue("rno"));
        Assert.Equal("00000000", c.GetFieldValue("strtime"));
        Assert.Equal("不限", c.GetFieldValue("courselevel"));
        Assert.Equal(1, c.GetFieldValue("schoolid"));
        Assert.Equal("", c.GetFieldValue("cb_user"));
    }

    [Fact]
    public void Component_NameAndVersion()
    {
        IEntity c = new Course();
        Assert.Equal("BrivoLor", c.GetComponentName());
        Assert.Equal(System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivoLorVersion.txt")), c.GetComponentVersion());
    }

    [Fact]
    public void LastInput_KeepsTheTenNewestDistinctValuesOnDisk()
    {
        new Course();
        string field = "f" + Guid.NewGuid().ToString("N");
        // Twelve values are set, then v11 again. The repeat is not stored twice, and only the ten
        // newest, v11 down to v2, are written newest first.
        for (int i = 0; i < 12; i++) LastInput.SetValue(field, "v" + i);
        LastInput.SetValue(field, "v11");
        LastInput.Save();
        Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(i => "v" + i), System.IO.File.ReadAllLines(Path.Combine(appData, "BrivoLor", field + ".last.txt")));
    }

    [Fact]
    public void UI_SavesAndReadsThePosition()
    {
        UI.SavePosSize(new PoseSize { pos = new Point(10, 20), size = new Size(300, 400) }, "uitest");
        PoseSize ps = UI.GetPosSize("uitest");
        Assert.Equal(new Point(10, 20), ps.pos);
        Assert.Equal(new Size(300, 400), ps.size);
        // A name with no saved position gives null.
        Assert.Null(UI.GetPosSize("none"));
    }

    [Fact]
    public void TempSave_WritesAndReadsTheDraft()
    {
        IEntity c = new Course();
        TempSave.Save(c, "drafttest");
        var kvs = TempSave.Read("drafttest");
        // The draft holds one entry per field; a name with no draft reads as null.
        Assert.Equal(c.GetAllFields().Count, kvs.Count);
        Assert.Contains(kvs, kv => kv.Key == "rno" && kv.Value == (string)c.GetFieldValue("rno"));
        Assert.Null(TempSave.Read("none"));
    }

    [Fact]
    public void Helpers_TeacherColumnsRefPageAndBlanks()
    {
        addTeacher();
        Assert.Equal("测试教师", CatcherEntity.common.Teacher.GetTeacherById(7).name);
        Assert.Equal(0, CatcherEntity.common.Teacher.GetTeacherById(0).id);
        // 连接的密码只在 CatcherEntityDB.json 里，程序里没有
        Encoding latin1 = Encoding.GetEncoding(28591);
        Assert.DoesNotContain(latin1.GetString(Encoding.Unicode.GetBytes(DB.GetSetting("teacher")["password"])), latin1.GetString(System.IO.File.ReadAllBytes(typeof(DB).Assembly.Location)));
        DataTable t = new DataTable();
        t.Columns.Add("ID");
        t.Columns.Add("Rno");
        // With true, the names come back lower-cased, in column order.
        Assert.Equal(new[] { "id", "rno" }, DB.GetColumnNameList(t.NewRow(), true));
        // Data without the HTML format carries no source page, so the result is an empty string.
        Assert.Equal("", Operate.GetRefPage(new DataObject(DataFormats.StringFormat, "x")));
        // CR and LF each become a space and a tab becomes one space, so "a\r\nb\tc" gives "a  b
        // c".
        Assert.Equal("a  b c", Operate.AntiInvalidChar("a\r\nb\tc"));
    }
}

// 宿主程序的替身：只做主程序对 IEntity 插件的那一部分，加载 BrivoLor.Course。
// 登录是登录服务，不重建：用户名取 Environment.UserName。
using System;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using CatcherEntity;
using CatcherEntity.common;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new MainForm(new BrivoLor.Course()));
    }
}

class MainForm : Form
{
    private readonly IEntity entity;
    /// <summary>
    /// LabelEdit lets the user type over a node's text, which AfterLabelEdit passes to the entity.
    /// The ImageList is cleared and refilled on every fill, with one image per field keyed by the
    /// field name.
    /// </summary>
    private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, LabelEdit = true, AllowDrop = true, ImageList = new ImageList { ImageSize = new Size(25, 14) } };
    private readonly TextBox input = new TextBox { Width = 300 };
    /// <summary>
    /// Receives the plug-in's refresh requests. It is started at the end of the constructor and
    /// closed in FormClosing, which ends the onRequest loop.
    /// </summary>
    private readonly HttpListener listener = new HttpListener();

    public MainForm(IEntity entity)
    {
        this.entity = entity;
        entity.SetUserName(Environment.UserName);
        entity.RestoreTemp();
        Text = entity.GetComponentName() + " " + entity.GetComponentVersion();
        Size = new Size(500, 700);
        // A saved position and size for this component name, if one exists, replaces the default
        // 500x700 size and the default start position.
        PoseSize ps = UI.GetPosSize(entity.GetComponentName());
        if (ps != null)
        {
            StartPosition = FormStartPosition.Manual;
            Location = ps.pos;
            Size = ps.size;
        }

        FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        bar.Controls.Add(input);
        addButton(bar, "读取", () => entity.Load(input.Text.Trim()));
        addButton(bar, "保存", () =>
        {
            string r = entity.Save();
            // An empty string from Save means success; any other string is the error shown to the
            // user.
            MessageBox.Show(r == "" ? "保存成功" : r);
        });
        addButton(bar, "网页", () => entity.WebClickEvent(input.Text.Split(',')));
        Controls.Add(tree);
        Controls.Add(bar);

        tree.AfterLabelEdit += (s, e) =>
        {
            // The edit is always cancelled, so the tree keeps no typed text of its own. The entity
            // gets the label, and the rebuild is posted with BeginInvoke so the nodes are not
            // cleared while the tree is still inside its own label-edit event. Label is null when
            // the edit is cancelled, and then nothing is sent.
            e.CancelEdit = true;
            if (e.Label != null)
            {
                entity.SetFieldValue(e.Node.Name, e.Label, "edit", null);
                BeginInvoke((Action)fill);
            }
        };
        tree.DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
        tree.DragDrop += (s, e) =>
        {
            // Drop coordinates arrive in screen pixels and are converted to tree coordinates to
            // find the target node. A drop that lands on no node does nothing.
            TreeNode node = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
            if (node != null)
            {
                entity.SetFieldValue(node.Name, e.Data, "drop", null);
                fill();
            }
        };
        tree.NodeMouseDoubleClick += (s, e) =>
        {
            // For fields flagged HideMainWhenDoubleClick, the main window is hidden while the
            // entity handles the double-click and shown again afterwards.
            bool hide = entity.GetField(e.Node.Name).HideMainWhenDoubleClick;
            if (hide) Hide();
            entity.DoubleClickNode(e.Node);
            if (hide) Show();
            // The tree is not rebuilt if the double-click left the node in label editing, since
            // clearing the nodes would end that edit.
            if (!e.Node.IsEditing) fill();
        };
        tree.NodeMouseClick += (s, e) =>
        {
            if (e.Button != MouseButtons.Right) return;
            tree.SelectedNode = e.Node;
            entity.RightClickNode(e.Node);
            // RightClickNode may attach a ContextMenuStrip to the node; if it does not, no menu is
            // shown.
            ContextMenuStrip cms = e.Node.ContextMenuStrip;
            if (cms == null) return;
            // Mono 的 Show(control, point) 不像 .NET 那样设置 SourceControl，菜单处理靠它找到节点
            typeof(ContextMenuStrip).GetMethod("SetSourceControl", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(cms, new object[] { tree });
            cms.Show(tree, e.Location);
        };
        FormClosing += (s, e) =>
        {
            UI.SavePosSize(new PoseSize { pos = Location, size = Size }, entity.GetComponentName());
            LastInput.Save();
            listener.Close();
        };

        // 插件在菜单选择后请求 http://localhost:3400/refresh 刷新主界面
        listener.Prefixes.Add("http://localhost:3400/");
        listener.Start();
        listener.BeginGetContext(onRequest, null);
        fill();
    }

    private void addButton(Control bar, string text, Action action)
    {
        Button b = new Button { Text = text, AutoSize = true };
        b.Click += (s, e) => { action(); fill(); };
        bar.Controls.Add(b);
    }

    /// <summary>
    /// Runs on a thread-pool thread. Each request gets an empty response, and a /refresh path
    /// rebuilds the tree on the UI thread through BeginInvoke. The next BeginGetContext is then
    /// issued so listening continues. After the listener is closed, EndGetContext throws one of the
    /// caught exceptions and the loop stops quietly.
    /// </summary>
    private void onRequest(IAsyncResult ar)
    {
        try
        {
            HttpListenerContext ctx = listener.EndGetContext(ar);
            if (ctx.Request.Url.AbsolutePath == "/refresh") BeginInvoke((Action)fill);
            ctx.Response.Close();
            listener.BeginGetContext(onRequest, null);
        }
        catch (ObjectDisposedException) { }
        catch (HttpListenerException) { }
    }

    /// <summary>
    /// Rebuilds the tree from the entity's showable fields. It runs after every toolbar action,
    /// edit, drop, double-click that does not leave a node editing, and refresh request.
    /// </summary>
    private void fill()
    {
        tree.BeginUpdate();
        tree.Nodes.Clear();
        tree.ImageList.Images.Clear();
        foreach (var f in entity.ShowableFields())
        {
            // The node key is the field name, which every handler uses to address the field. The
            // node text is showValue when that is set, otherwise the raw value as a string.
            TreeNode node = tree.Nodes.Add(f.name, string.IsNullOrEmpty(f.showValue) ? Convert.ToString(f.value) : f.showValue);
            if (f.img != null)
            {
                tree.ImageList.Images.Add(f.name, f.img);
                node.ImageKey = node.SelectedImageKey = f.name;
            }
        }
        tree.EndUpdate();
    }
}

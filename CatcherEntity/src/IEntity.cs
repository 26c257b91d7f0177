using System.Collections.Generic;
using System.Windows.Forms;
using CatcherEntity.model;

namespace CatcherEntity
{
    /// <summary>
    /// 主程序为实体编辑开发者提供的api，主程序会通过这些对象将页面传递过来
    /// 实体编辑开发者需要实现给接口，主程序会将数据库连接，webbrowser控件传递给开发者
    /// 后续开发者可以根据这些控件完成编写实体主界面的开发
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// 保存实体情况，在主程序需要实体转存内容时，实体编辑器将转储内容传递到主程序保存
        /// </summary>
        /// <returns></returns>
        string Save();
        /// <summary>
        /// 主程序需要实体编辑器提供可以在web页面显示的字段，以便主程序为这些字段生成html表单
        /// 实体编辑器需要编写或者标记属性，以便为这些字段提供说明。
        /// </summary>
        /// <returns></returns>

        List<CommonField> ShowableFields();

        /// <summary>
        /// 当用户编辑web表单，点击保存时，主程序会将请求中对应的数据传递给实体编辑器
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <param name="fromEvent"></param>
        /// <returns></returns>
        void SetFieldValue(string field, object value, string fromEvent,string showValue);

        /// <summary>
        /// 获取实体的某个属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object GetFieldValue(string fieldName);

        /// <summary>
        /// 获取指定名称的字段
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        CommonField GetField(string name);

        /// <summary>
        /// 当在树节点双击时由主程序调用
        /// </summary>
        /// <param name="node">呗双击的节点</param>
        /// <returns></returns>
        void DoubleClickNode(TreeNode node);

        /// <summary>
        /// 当节点被右击时由主程序调用
        /// </summary>
        /// <param name="node">被右击的节点</param>
        void RightClickNode(TreeNode node);

        /// <summary>
        /// 当Web表单出现需要显示的单元控件，也就是在web点击，会调用该函数
        /// </summary>
        /// <param name="args">可能的参数，第一个参数为字段名，其余的参数必须提交给controller的addEntityData事件解析。</param>
        void WebClickEvent(string[] args);

        /// <summary>
        /// 当主程序登录成功之后，会调用
        /// </summary>
        /// <param name="username"></param>
        void SetUserName(string username);


        /// <summary>
        /// 当调用读取按钮时会调用
        /// </summary>
        /// <param name="identifier"></param>
        void Load(string identifier);
        /// <summary>
        /// 返回实体维护插件的名称
        /// </summary>
        /// <returns></returns>
        string GetComponentName();

        /// <summary>
        /// 返回实体维护插件的版本号
        /// </summary>
        /// <returns></returns>
        string GetComponentVersion();

        /// <summary>
        /// 获取所有的字段，个dropdown所用
        /// </summary>
        /// <returns></returns>
        List<CommonField> GetAllFields();

        /// <summary>
        /// 插件启动之后重新加载上次没保存的数据
        /// </summary>
        void RestoreTemp();
    }
}

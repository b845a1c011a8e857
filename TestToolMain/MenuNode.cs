using System.Collections.ObjectModel;

namespace TestToolMain
{
   public class MenuNode
    {
        /// <summary>
        /// Returns the node itself, so a binding path can reach the whole node.
        /// </summary>
        public MenuNode SelfNode
        {
            get { return this; }
        }

        public MenuNode()
        {
            // Items starts empty, so a leaf node has no children rather than null.
            Items = new ObservableCollection<MenuNode>();
        }
        /// <summary>
        /// 窗体的DLL名，绝对路径；
        /// </summary>
        public string FormDll { get; set; }
        /// <summary>
        /// 窗体类型名；
        /// </summary>
        public string FormName { get; set; }
        /// <summary>
        /// 菜单名；
        /// </summary>
        public string MenuName { get; set; }
        /// <summary>
        /// 菜单图标；
        /// </summary>
        public string PicPath { get; set; }
        /// <summary>
        /// 窗体载入模式：0为用户控件，1为弹出窗体；
        /// </summary>
        public int Visible { get; set; }
        /// <summary>
        /// 子节点；
        /// </summary>
        public ObservableCollection<MenuNode> Items { get; set; }
    }
}

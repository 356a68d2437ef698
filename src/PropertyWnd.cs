using System.Windows.Forms;

namespace BehaviorTreeTool
{
	/// <summary>
	/// 属性面板
	/// </summary>
	public class PropertyWnd : PropertyGrid
	{
		/// <summary>
		/// 显示 props 的属性, null 时清空
		/// </summary>
		public void SetProps( object props )
		{
			SelectedObject = props;
		}
	}
}

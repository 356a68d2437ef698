/*
 * Reads the node type catalogue from an XML file. Each NodeType element becomes one config,
 * holding its Name and a style whose child limit comes from MaxChildren, and the list keeps
 * document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace BehaviorTreeTool
{
	/// <summary>
	/// 结点类型的样式
	/// </summary>
	public class BehaviorTreeNodeStyle
	{
		/// <summary>
		/// 可挂的子结点数, 0 为叶子结点
		/// </summary>
		public int m_maxChildrenCount;
	}

	/// <summary>
	/// 结点类型
	/// </summary>
	public class BehaviorTreeNodeConfig
	{
		public string Name;
		public BehaviorTreeNodeStyle Style = new BehaviorTreeNodeStyle();

		/// <summary>
		/// 从结点类型文件中读取所有结点类型
		/// </summary>
		public static List<BehaviorTreeNodeConfig> Load( string path )
		{
			List<BehaviorTreeNodeConfig> configs = new List<BehaviorTreeNodeConfig>();
			XmlDocument document = new XmlDocument();
			document.Load( path );

			// GetElementsByTagName searches all descendants of the root, not only its direct
			// children.
			foreach ( XmlElement element in document.DocumentElement.GetElementsByTagName( "NodeType" ) )
			{
				BehaviorTreeNodeConfig config = new BehaviorTreeNodeConfig();
				config.Name = element.GetAttribute( "Name" );
				// int.Parse throws if MaxChildren is not an integer, and that aborts the whole
				// load.
				config.Style.m_maxChildrenCount = int.Parse( element.GetAttribute( "MaxChildren" ) );
				configs.Add( config );
			}

			return configs;
		}
	}
}

/*
 * Plain data holders for a meta type: its id, name, description and linked form model, plus its
 * attributes held either as a flat list or in a two-level dictionary. Each attribute can carry the
 * control model it is bound to.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Core.Api.Model
{
	public class MetaTypeModel
	{
		public string TypeId { get; set; }
		public string TypeName { get; set; }
		public string TypeDescription { get; set; }		
		public FormModel FormModel { get; set; }

		//二级分类
		public Dictionary<string, Dictionary<string, MetaAttrModel>> MetaAttrLists { get; set; }
		
		//一级分类
		public IList<MetaAttrModel> MetaAttrList { get; set; }
	}

	public class MetaAttrModel
	{
		//属性主键：如果不是表字段，需要扩展如下属性： AttrId = ControlId(表单填报UI中的控件Id)
		public string AttrId { get; set; }
		//属性名：如果不是表字段，需要扩展如下属性： AttrName = Name(控件属性名称)
		public string AttrName { get; set; }
		//属性值：如果不是表字段，需要扩展如下属性： AttrValue = Value(控件属性值)
		public string AttrValue { get; set; }

		//控件模型
		public ControlModel ControlModel { get; set; }
	}
}

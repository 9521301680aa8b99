using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
public class XmlData : valueObject
{
    
    private DataMapEntry[] mAPField;

    [XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [XmlArrayItemAttribute("E", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public DataMapEntry[] MAP
    {
        get
        {
            return this.mAPField;
        }
        set
        {
            this.mAPField = value;
        }
    }
}

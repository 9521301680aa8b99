using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
public class DataMapEntry {
    
    private string kField;
    
    private string vField;

    [XmlAttributeAttribute()]
    public string k
    {
        get
        {
            return this.kField;
        }
        set
        {
            this.kField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string v
    {
        get
        {
            return this.vField;
        }
        set
        {
            this.vField = value;
        }
    }
}

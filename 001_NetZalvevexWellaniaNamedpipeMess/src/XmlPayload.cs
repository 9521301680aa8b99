using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[SerializableAttribute()]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
public class XmlPayload : valueObject
{
    private XmlData dATAField;
    
    private XmlOperation opField;
    
    private bool opFieldSpecified;
    
    private string tField;

    [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public XmlData DATA
    {
        get
        {
            return this.dATAField;
        }
        set
        {
            this.dATAField = value;
        }
    }
    
    [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public XmlOperation OP
    {
        get
        {
            return this.opField;
        }
        set
        {
            this.opField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool OPSpecified
    {
        get
        {
            return this.opFieldSpecified;
        }
        set
        {
            this.opFieldSpecified = value;
        }
    }
    
    [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string T
    {
        get
        {
            return this.tField;
        }
        set
        {
            this.tField = value;
        }
    }
}

using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute("MSG", Namespace="", IsNullable=false)]
public class XmlMessage : valueObject
{
    
    private XmlHeader hField;
    
    private XmlPayload plField;

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public XmlHeader H
    {
        get
        {
            return this.hField;
        }
        set
        {
            this.hField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public XmlPayload PL
    {
        get
        {
            return this.plField;
        }
        set
        {
            this.plField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class XmlHeader : valueObject
{

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PID
    {
        get
        {
            return this.pIDField;
        }
        set
        {
            this.pIDField = value;
        }
    }

    private net.zalvevex.wellania.namedpipe.messaging.message.MessageFrameFlag typeField;

    private string pIDField;

    private long sEQField;

    private bool sEQFieldSpecified;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public long SEQ
    {
        get
        {
            return this.sEQField;
        }
        set
        {
            this.sEQField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SEQSpecified
    {
        get
        {
            return this.sEQFieldSpecified;
        }
        set
        {
            this.sEQFieldSpecified = value;
        }
    }

    public net.zalvevex.wellania.namedpipe.messaging.message.MessageFrameFlag FTYPE
    {
        get
        {
            return this.typeField;
        }
        set
        {
            this.typeField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(XmlData))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(XmlPayload))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(XmlHeader))]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(XmlMessage))]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public abstract class valueObject
{
    
}

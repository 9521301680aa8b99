/*
 * Lists the same members as Operation in the same order, so their numeric values match, zero
 * through seven.
 */
#pragma warning disable 1591, 0612

[global::System.Serializable]
[global::System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
public enum XmlOperation {
  CREATE = 0,
  UPDATE = 1,
  DELETE = 2,
  DESTROY = 3,
  CMD_INVOKE = 4,
  CMD_RESPONSE = 5,
  CMD_STATUS_INVOKE = 6,
  CMD_STATUS_RESPONSE = 7,
}
#pragma warning restore 1591, 0612

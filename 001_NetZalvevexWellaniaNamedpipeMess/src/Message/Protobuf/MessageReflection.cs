/*
 * Builds the Google.Protobuf file descriptor for the ProtobufMessage type family and hands it out
 * through a read-only static property. The static constructor decodes a base64 blob into the
 * serialized schema bytes and passes them to FileDescriptor.FromGeneratedCode together with a tree
 * of GeneratedClrTypeInfo records. Those records tie each CLR message class and its static Parser
 * to a message in the schema. The finished descriptor is kept in one private static field that
 * every caller shares. Callers need no setup order, because the runtime runs the static
 * constructor before the first read of Descriptor.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using System;
using Google.Protobuf.Reflection;
using pbr = global::Google.Protobuf.Reflection;
namespace Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf {
  /// <summary>Holder for reflection information generated from net/zalvevex/wellania/namedpipe/messaging/message/protobuf/message.proto</summary>
  public static class MessageReflection {

    #region Descriptor
    /// <summary>File descriptor of the message schema</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the cached field and does no work per call. Once the static constructor has
      // finished, this value is never null. If that constructor threw, for example on bad base64
      // or schema bytes that do not parse, every read here throws TypeInitializationException
      // instead, and the class stays unusable for the rest of the process.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, at the end of the static constructor, and never written anywhere else
    /// in this class. All readers therefore get the same FileDescriptor instance. The runtime's
    /// type-initialization lock makes concurrent first readers wait for that single build rather
    /// than each building their own descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs at most once, before the first access to Descriptor. The steps run in a fixed order:
    /// the text is decoded to bytes, the descriptor is built, and only then is the field assigned.
    /// If any step throws, the field is never set.
    /// </summary>
    static MessageReflection() {
      // string.Concat joins the chunks in the order listed into one base64 text. The split points
      // between chunks mean nothing; only the joined text counts. FromBase64String throws
      // FormatException on text that is not valid base64. Any edit to a chunk changes the decoded
      // bytes, which FromGeneratedCode must then parse as the serialized schema. A bad edit can
      // therefore fail at startup, or leave the schema out of step with the type records passed
      // below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CkZuZXQvaWNlZWRnZS9pY2Vjb3JlL25hbWVkcGlwZS9tZXNzYWdpbmcvbWVz",
            "c2FnZS9wcm90b2J1Zi9tZXNzYWdlLnByb3RvEjhuZXQuaWNlZWRnZS5pY2Vj",
            "b3JlLm5hbWVkcGlwZS5tZXNzYWdpbmcubWVzc2FnZS5wcm90b2J1ZiKFHAoP",
            "UHJvdG9idWZNZXNzYWdlEmgKBmhlYWRlchgBIAEoCzJYLm5ldC5pY2VlZGdl",
            "LmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5tZXNzYWdlLnByb3RvYnVm",
            "LlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZkhlYWRlchJqCgdwYXlsb2FkGAIg",
            "ASgLMlkubmV0LmljZWVkZ2UuaWNlY29yZS5uYW1lZHBpcGUubWVzc2FnaW5n",
            "Lm1lc3NhZ2UucHJvdG9idWYuUHJvdG9idWZNZXNzYWdlLlByb3RvYnVmUGF5",
            "bG9hZBrKAgoOUHJvdG9idWZIZWFkZXISFgoOc2VxdWVuY2VOdW1iZXIYASAB",
            "KAMSDwoHcHJveHlJZBgCIAEoCRJ3CgtmcmFtaW5nVHlwZRgEIAEoDjJiLm5l",
            "dC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5tZXNzYWdl",
            "LnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZkhlYWRlci5GcmFt",
            "ZVR5cGUSagoJYWNrUmFuZ2VzGAUgAygLMlcubmV0LmljZWVkZ2UuaWNlY29y",
            "ZS5uYW1lZHBpcGUubWVzc2FnaW5nLm1lc3NhZ2UucHJvdG9idWYuUHJvdG9i",
            "dWZNZXNzYWdlLlByb3RvYnVmUmFuZ2UiKgoJRnJhbWVUeXBlEgcKA0FQSRAA",
            "EgcKA0FDSxABEgsKB0NPTlRST0wQAhopCg1Qcm90b2J1ZlJhbmdlEgsKA21p",
            "bhgBIAEoEhILCgNtYXgYAiABKBIaoxcKD1Byb3RvYnVmUGF5bG9hZBJ6Cgdp",
            "bnREYXRhGAEgAygLMmkubmV0LmljZWVkZ2UuaWNlY29yZS5uYW1lZHBpcGUu",
            "bWVzc2FnaW5nLm1lc3NhZ2UucHJvdG9idWYuUHJvdG9idWZNZXNzYWdlLlBy",
            "b3RvYnVmUGF5bG9hZC5Qcm90b2J1ZkludERhdGEShAEKDGludEFycmF5RGF0",
            "YRgCIAMoCzJuLm5ldC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3Nh",
            "Z2luZy5tZXNzYWdlLnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1",
            "ZlBheWxvYWQuUHJvdG9idWZJbnRBcnJheURhdGESfAoIbG9uZ0RhdGEYAyAD",
            "KAsyai5uZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNzYWdpbmcu",
            "bWVzc2FnZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9idWZQYXls",
            "b2FkLlByb3RvYnVmTG9uZ0RhdGEShgEKDWxvbmdBcnJheURhdGEYBCADKAsy",
            "by5uZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNzYWdpbmcubWVz",
            "c2FnZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9idWZQYXlsb2Fk",
            "LlByb3RvYnVmTG9uZ0FycmF5RGF0YRJ+CglmbG9hdERhdGEYBSADKAsyay5u",
            "ZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNzYWdpbmcubWVzc2Fn",
            "ZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9idWZQYXlsb2FkLlBy",
            "b3RvYnVmRmxvYXREYXRhEogBCg5mbG9hdEFycmF5RGF0YRgGIAMoCzJwLm5l",
            "dC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5tZXNzYWdl",
            "LnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZlBheWxvYWQuUHJv",
            "dG9idWZGbG9hdEFycmF5RGF0YRKAAQoKZG91YmxlRGF0YRgHIAMoCzJsLm5l",
            "dC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5tZXNzYWdl",
            "LnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZlBheWxvYWQuUHJv",
            "dG9idWZEb3VibGVEYXRhEooBCg9kb3VibGVBcnJheURhdGEYCCADKAsycS5u",
            "ZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNzYWdpbmcubWVzc2Fn",
            "ZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9idWZQYXlsb2FkLlBy",
            "b3RvYnVmRG91YmxlQXJyYXlEYXRhEoIBCgtib29sZWFuRGF0YRgJIAMoCzJt",
            "Lm5ldC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5tZXNz",
            "YWdlLnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZlBheWxvYWQu",
            "UHJvdG9idWZCb29sZWFuRGF0YRKMAQoQYm9vbGVhbkFycmF5RGF0YRgKIAMo",
            "CzJyLm5ldC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2luZy5t",
            "ZXNzYWdlLnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZlBheWxv",
            "YWQuUHJvdG9idWZCb29sZWFuQXJyYXlEYXRhEoABCgpzdHJpbmdEYXRhGAsg",
            "AygLMmwubmV0LmljZWVkZ2UuaWNlY29yZS5uYW1lZHBpcGUubWVzc2FnaW5n",
            "Lm1lc3NhZ2UucHJvdG9idWYuUHJvdG9idWZNZXNzYWdlLlByb3RvYnVmUGF5",
            "bG9hZC5Qcm90b2J1ZlN0cmluZ0RhdGESigEKD3N0cmluZ0FycmF5RGF0YRgM",
            "IAMoCzJxLm5ldC5pY2VlZGdlLmljZWNvcmUubmFtZWRwaXBlLm1lc3NhZ2lu",
            "Zy5tZXNzYWdlLnByb3RvYnVmLlByb3RvYnVmTWVzc2FnZS5Qcm90b2J1ZlBh",
            "eWxvYWQuUHJvdG9idWZTdHJpbmdBcnJheURhdGEShgEKDWJ5dGVBcnJheURh",
            "dGEYDSADKAsyby5uZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNz",
            "YWdpbmcubWVzc2FnZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9i",
            "dWZQYXlsb2FkLlByb3RvYnVmQnl0ZUFycmF5RGF0YRJ+CglvcGVyYXRpb24Y",
            "DiABKA4yay5uZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5tZXNzYWdp",
            "bmcubWVzc2FnZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJvdG9idWZQ",
            "YXlsb2FkLlByb3RvYnVmT3BlcmF0aW9uEgwKBHR5cGUYDyABKAkSdAoIbWV0",
            "YWRhdGEYECABKAsyYi5uZXQuaWNlZWRnZS5pY2Vjb3JlLm5hbWVkcGlwZS5t",
            "ZXNzYWdpbmcubWVzc2FnZS5wcm90b2J1Zi5Qcm90b2J1Zk1lc3NhZ2UuUHJv",
            "dG9idWZQYXlsb2FkLk1ldGFkYXRhGi4KD1Byb3RvYnVmSW50RGF0YRIMCgRu",
            "YW1lGAEgASgJEg0KBXZhbHVlGAIgASgRGjcKFFByb3RvYnVmSW50QXJyYXlE",
            "YXRhEgwKBG5hbWUYASABKAkSEQoFYXJyYXkYAiADKBFCAhABGi8KEFByb3Rv",
            "YnVmTG9uZ0RhdGESDAoEbmFtZRgBIAEoCRINCgV2YWx1ZRgCIAEoEho4ChVQ",
            "cm90b2J1ZkxvbmdBcnJheURhdGESDAoEbmFtZRgBIAEoCRIRCgVhcnJheRgC",
            "IAMoEkICEAEaMAoRUHJvdG9idWZGbG9hdERhdGESDAoEbmFtZRgBIAEoCRIN",
            "CgV2YWx1ZRgCIAEoAho5ChZQcm90b2J1ZkZsb2F0QXJyYXlEYXRhEgwKBG5h",
            "bWUYASABKAkSEQoFYXJyYXkYAiADKAJCAhABGjEKElByb3RvYnVmRG91Ymxl",
            "RGF0YRIMCgRuYW1lGAEgASgJEg0KBXZhbHVlGAIgASgBGjoKF1Byb3RvYnVm",
            "RG91YmxlQXJyYXlEYXRhEgwKBG5hbWUYASABKAkSEQoFYXJyYXkYAiADKAFC",
            "AhABGjIKE1Byb3RvYnVmQm9vbGVhbkRhdGESDAoEbmFtZRgBIAEoCRINCgV2",
            "YWx1ZRgCIAEoCBo7ChhQcm90b2J1ZkJvb2xlYW5BcnJheURhdGESDAoEbmFt",
            "ZRgBIAEoCRIRCgVhcnJheRgCIAMoCEICEAEaMQoSUHJvdG9idWZTdHJpbmdE",
            "YXRhEgwKBG5hbWUYASABKAkSDQoFdmFsdWUYAiABKAkaNgoXUHJvdG9idWZT",
            "dHJpbmdBcnJheURhdGESDAoEbmFtZRgBIAEoCRINCgVhcnJheRgCIAMoCRo0",
            "ChVQcm90b2J1ZkJ5dGVBcnJheURhdGESDAoEbmFtZRgBIAEoCRINCgV2YWx1",
            "ZRgCIAEoDBpfCghNZXRhZGF0YRIXCg9pbnZvY2F0aW9uSW5kZXgYECABKBIS",
            "EwoLc3luY2hyb25vdXMYESABKAgSEgoKaW5Qcm9ncmVzcxgSIAEoCBIRCgll",
            "eGNlcHRpb24YEyABKAkilgEKEVByb3RvYnVmT3BlcmF0aW9uEgoKBkNSRUFU",
            "RRAAEgoKBlVQREFURRABEgoKBkRFTEVURRACEgsKB0RFU1RST1kQAxIOCgpD",
            "TURfSU5WT0tFEAQSEAoMQ01EX1JFU1BPTlNFEAUSFQoRQ01EX1NUQVRVU19J",
            "TlZPS0UQBhIXChNDTURfU1RBVFVTX1JFU1BPTlNFEAdCGUIXUHJvdG9CdWZN",
            "ZXNzYWdlUHJvdG9jb2xiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Parser, new[]{ "Header", "Payload" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Parser, new[]{ "SequenceNumber", "ProxyId", "FramingType", "AckRanges" }, null, new[]{ typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types.FrameType) }, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufRange), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufRange.Parser, new[]{ "Min", "Max" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Parser, new[]{ "IntData", "IntArrayData", "LongData", "LongArrayData", "FloatData", "FloatArrayData", "DoubleData", "DoubleArrayData", "BooleanData", "BooleanArrayData", "StringData", "StringArrayData", "ByteArrayData", "Operation", "Type", "Metadata" }, null, new[]{ typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation) }, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringArrayData.Parser, new[]{ "Name", "Array" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufByteArrayData), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.ProtobufByteArrayData.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.Metadata), global::Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types.Metadata.Parser, new[]{ "InvocationIndex", "Synchronous", "InProgress", "Exception" }, null, null, null)})})
          }));
    }
    #endregion

  }
}

#endregion Designer generated code

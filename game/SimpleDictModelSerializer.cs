/*
 * Serializes and deserializes SimpleDictModel through protobuf-net's ProtoWriter and ProtoReader
 * with hand-written code for each type. The TypeModel base gets a type's key from GetKeyImpl, then
 * Serialize and Deserialize use that key to pick a typed Write or Read overload. A model's
 * dictionary goes on the wire as repeated field 1. Each entry is a length-prefixed sub-message
 * holding the key as field 1 and the value as field 2.
 */
using System;
using ProtoBuf;
/// <summary>
/// The positions in knownTypes (0, 1, 2) are the keys that the Serialize and Deserialize switches
/// match, so reordering the array means changing those cases too. Write refuses any derived type.
/// </summary>
public sealed class SimpleDictModelSerializer : global::ProtoBuf.Meta.TypeModel{private readonly global::System.Type[]knownTypes;public SimpleDictModelSerializer(){knownTypes=new global::System.Type[]{typeof(global::SimpleDictModel),typeof(global::ProtoBuf.KeyValuePairSurrogate<string,string>),typeof(global::System.Collections.Generic.KeyValuePair<string,string>)};}private static void Write(global::SimpleDictModel obj,global::ProtoBuf.ProtoWriter dest){global::System.Type type = obj.GetType();if (type != typeof(global::SimpleDictModel)){ThrowUnexpectedSubtype(typeof(global::SimpleDictModel),type);}
// A null dictionary and an empty one both write no fields, so the wire can't tell them apart. Two
// entries produce two separate field-1 sub-messages.
global::System.Collections.Generic.Dictionary<string,string>dict=obj.Dict;if(dict!=null){foreach(global::System.Collections.Generic.KeyValuePair<string,string>pair in dict){ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.String,dest);global::ProtoBuf.SubItemToken subToken=ProtoWriter.StartSubItem(null,dest);Write(pair,dest);ProtoWriter.EndSubItem(subToken,dest);}}}
private static global::SimpleDictModel Read(global::SimpleDictModel instance,global::ProtoBuf.ProtoReader source){int num;while((num=source.ReadFieldHeader())>0)switch(num){case 1:{if(instance==null)instance=new global::SimpleDictModel();
// An existing Dict is reused, so reading into a filled model adds to it, and Add through
// ICollection throws on a duplicate key. TryReadFieldHeader lets one pass take consecutive field-1
// entries. Input with no fields still yields a new model.
global::System.Collections.Generic.Dictionary<string,string>dict=instance.Dict;if(dict==null)dict=new global::System.Collections.Generic.Dictionary<string,string>();int fieldNumber=source.FieldNumber;do{global::ProtoBuf.SubItemToken subToken=ProtoReader.StartSubItem(source);global::System.Collections.Generic.KeyValuePair<string,string>item=Read(default(global::System.Collections.Generic.KeyValuePair<string,string>),source);ProtoReader.EndSubItem(subToken,source);((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string,string>>)dict).Add(item);}while(source.TryReadFieldHeader(fieldNumber));instance.Dict=dict;}break;default:if(instance==null)instance=new global::SimpleDictModel();source.SkipField();break;}return instance??new global::SimpleDictModel();}
private static void Write(global::ProtoBuf.KeyValuePairSurrogate<string,string>obj,global::ProtoBuf.ProtoWriter dest){
if(obj.Key!=null){ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.String,dest);ProtoWriter.WriteString(obj.Key,dest);}
if(obj.Value!=null){ProtoWriter.WriteFieldHeader(2,global::ProtoBuf.WireType.String,dest);ProtoWriter.WriteString(obj.Value,dest);}}
/// <summary>
/// A field missing from the input keeps the instance's current value, and unknown fields are
/// skipped.
/// </summary>
private static global::ProtoBuf.KeyValuePairSurrogate<string,string>Read(global::ProtoBuf.KeyValuePairSurrogate<string,string>instance,global::ProtoBuf.ProtoReader source){int num;while((num=source.ReadFieldHeader())>0)switch(num){case 1:{
instance.Key=source.ReadString();
break;}case 2:{
instance.Value=source.ReadString();
break;}default:source.SkipField();break;}
return instance;}
/// <summary>
/// The pair converts to a surrogate for writing. A null key or value writes no field, so that part
/// reads back as null.
/// </summary>
private static void Write(global::System.Collections.Generic.KeyValuePair<string,string>obj,global::ProtoBuf.ProtoWriter dest){global::ProtoBuf.KeyValuePairSurrogate<string,string>surrogate=obj;
if(surrogate.Key!=null){ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.String,dest);ProtoWriter.WriteString(surrogate.Key,dest);}
if(surrogate.Value!=null){ProtoWriter.WriteFieldHeader(2,global::ProtoBuf.WireType.String,dest);ProtoWriter.WriteString(surrogate.Value,dest);}}
/// <summary>
/// KeyValuePair is immutable, so fields are set on a surrogate and converted back to a pair at the
/// end.
/// </summary>
private static global::System.Collections.Generic.KeyValuePair<string,string>Read(global::System.Collections.Generic.KeyValuePair<string,string>instance,global::ProtoBuf.ProtoReader source){global::ProtoBuf.KeyValuePairSurrogate<string,string>surrogate=instance;int num;while((num=source.ReadFieldHeader())>0)switch(num){case 1:{
surrogate.Key=source.ReadString();
break;}case 2:{
surrogate.Value=source.ReadString();
break;}default:source.SkipField();break;}
instance=surrogate;return instance;}
/// <summary>
/// A type not in knownTypes gives -1, which matches no switch case.
/// </summary>
protected override int GetKeyImpl(global::System.Type type){return global::System.Array.IndexOf(knownTypes, type);}
protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest){switch(key){case 0:Write((global::SimpleDictModel)value,dest);break;case 1:Write((global::ProtoBuf.KeyValuePairSurrogate<string,string>)value,dest);break;case 2:Write((global::System.Collections.Generic.KeyValuePair<string,string>)value,dest);break;}}
/// <summary>
/// A key outside 0 to 2 returns null.
/// </summary>
protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source){switch(key){case 0: return Read((global::SimpleDictModel)value,source);case 1: return ReadSurrogate(value,source);case 2: return ReadPair(value,source);}return null;}
/// <summary>
/// When no value is given, reading starts from the default instance.
/// </summary>
internal static object ReadSurrogate(object value, global::ProtoBuf.ProtoReader source){return value==null?Read(default(global::ProtoBuf.KeyValuePairSurrogate<string,string>),source):Read((global::ProtoBuf.KeyValuePairSurrogate<string,string>)value,source);}
internal static object ReadPair(object value, global::ProtoBuf.ProtoReader source){return value==null?Read(default(global::System.Collections.Generic.KeyValuePair<string,string>),source):Read((global::System.Collections.Generic.KeyValuePair<string,string>)value,source);}}

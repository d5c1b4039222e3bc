/*
 * Wraps a LitJson JsonData node behind a JSONObject-style API. Typed constructors and StringJson
 * build nodes, AddField, Add and SetField grow objects and arrays, the indexers and HasField
 * navigate them, and str, n, l and b read scalars. The wrapper holds a single jsonData reference
 * and derives its Type from it on each read, so a node's kind is set by how it was built or
 * parsed. Typed reads of the wrong kind log an error and return "", 0 or false, and adds to the
 * wrong kind of node log and change nothing. The mutators call ResetList on the underlying data
 * after each write, and the keyed and indexed writes also call ResetKeys.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;

/// <summary>
/// 原本JSONObject的,基于LitJson
/// 
/// 不想改变太多原有代码，LitJson与JSONObject的解析方式不同，这里通过从原来的JSONObject的作为接口
/// 底层使用LitJson.JsonData, JsonData只能是Object，Array，等类型。
/// </summary>
public class JSONObject
{
    /// <summary>
    /// All wrapper state lives here; the constructors give null input a fresh empty JsonData
    /// instead of leaving this null.
    /// </summary>
    LitJson.JsonData jsonData;
    /// <summary>
    /// 类型
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL };
    /// <summary>
    /// Computed on every read, so it follows replacements of jsonData such as the one StringJson
    /// makes.
    /// </summary>
    public Type type
    {
        get
        {
            if (jsonData == null)
                return Type.NULL;
            return LitJsonType2JsonObjectType(jsonData.GetJsonType());
        }
    }
    public static bool IsValid(JSONObject json)
    {
        // A null reference and a node with no JSON kind yet, such as one from the parameterless
        // constructor, both count as invalid.
        return (null != json) && Type.NULL != json.type;
    }
    /// <summary>
    /// 是否为Object
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public static bool IsObject(JSONObject json)
    {
        return (null != json) && Type.OBJECT == json.type;
    }

    /// <summary>
    /// 获取当前节点的字符串类型的数据
    /// </summary>
    public string str
    {
        // Text is returned only for string nodes; any other kind logs an error naming its type and
        // yields "", which callers cannot tell apart from a real empty string.
        get
        {
            if (null != jsonData && jsonData.IsString == true)
            {
                return (string)jsonData;
            }
            else
            {
                Debug.LogError("ERROR! IT'S NOT A STRING TYPE JSON:" + this.type);
            }
            return "";
        }
    }
    /// <summary>
    /// 返回当前节点的字符串
    /// </summary>
    /// <returns></returns>
    public string Str()
    {
        // Method form of str with the same check and fallback.
        if (null != jsonData && jsonData.IsString == true)
        {
            return (String)jsonData;
        }
        else
        {
            Debug.LogError("ERROR! IT'S NOT A STRING TYPE JSON:" + this.type);
        }
        return "";
    }
    /// <summary>
    /// 当前节点的double型数据
    /// </summary>
    public double n
    {
        get
        {
            if (jsonData != null)
            {
                // Integer kinds are widened to double, so a node holding 2222 reads as 2222.0;
                // strings, bools and containers log an error and give 0.
                if (jsonData.IsDouble || jsonData.IsInt || jsonData.IsLong)
                {
                    return jsonData.IsDouble ? (Double)jsonData :
                            (
                                (jsonData.IsInt) ? (double)(int)jsonData : (double)(long)jsonData
                            );
                }
            }
            Debug.LogError("ERROR! IT'S NOT A DOUBLE TYPE JSON:" + this.type);
            return 0;
        }
    }
    /// <summary>
    /// 返回当前节点的double
    /// </summary>
    /// <returns></returns>
    public double N()
    {
        if (jsonData != null)
        {
            if (jsonData.IsDouble || jsonData.IsInt || jsonData.IsLong)
            {
                return jsonData.IsDouble ? (Double)jsonData :
                        (
                            (jsonData.IsInt) ? (double)(int)jsonData : (double)(long)jsonData
                        );
            }
        }
        Debug.LogError("ERROR! IT'S NOT A DOUBLE TYPE JSON:" + this.type);
        return 0;
    }
    /// <summary>
    /// 当前节点的long型数据
    /// </summary>
    public long l
    {
        get
        {
            if (jsonData != null)
            {
                // Only integer kinds qualify: a double such as 3.14 is not truncated but logs an
                // error and returns 0.
                if (jsonData.IsLong || jsonData.IsInt)
                {
                    // An int node is widened to long so both integer sizes share one result type.
                    return jsonData.IsInt ? (int)jsonData : (long)jsonData;
                }
            }
            Debug.LogError("ERROR! IT'S NOT A LONG TYPE JSON:" + this.type);
            return 0;
        }
    }
    /// <summary>
    /// 当前节点的long型数据
    /// </summary>
    public long L ()
    {
        if (jsonData != null)
        {
            if (jsonData.IsLong || jsonData.IsInt)
            {
                return jsonData.IsInt ? (int)jsonData : (long)jsonData;
            }
        }
        Debug.LogError("ERROR! IT'S NOT A LONG TYPE JSON:" + this.type);
        return 0;
    }
    /// <summary>
    /// 当前节点的bool型数据
    /// </summary>
    public bool b
    {
        get
        {
            // Only a real boolean node passes; a string "true" or a number 1 logs an error and
            // returns false.
            if (null != jsonData && true == jsonData.IsBoolean)
            {
                return (bool)jsonData;
            }
            else
            {
                Debug.LogError("ERROR! IT'S NOT A BOOL TYPE JSON:" + this.type);
            }
            return false;
        }
    }
    /// <summary>
    /// 返回当前节点的bool
    /// </summary>
    /// <returns></returns>
    public bool B()
    {
        if (null != jsonData && true == jsonData.IsBoolean)
        {
            return (bool)jsonData;
        }
        else
        {
            Debug.LogError("ERROR! IT'S NOT A BOOL TYPE JSON:" + this.type);
        }
        return false;
    }
    /// <summary>
    /// 获取当前节点的子节点json列表
    /// </summary>
    public JsonBetterList<JSONObject> list
    {
        get
        {
            // Children come from jsonData.GetLists(); the mutators below call ResetList after each
            // change to the data.
            return jsonData.GetLists();
        }
    }
    /// <summary>
    /// 获取当前节点Object的所有key
    /// </summary>
    public JsonBetterList<string> keys
    {
        get
        {
            // Keys come from jsonData.GetKeys(); keyed and indexed writes call ResetKeys after
            // changing the data.
            return jsonData.GetKeys();
        }
    }
    /// <summary>
    /// LitJson.JsonData.Type 到 JSONObject.Type 类型的转换
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private JSONObject.Type LitJsonType2JsonObjectType(LitJson.JsonType type)
    {
        JSONObject.Type res = Type.NULL;
        switch (type)
        {
            case JsonType.None:
                res = JSONObject.Type.NULL;
                break;
            case JsonType.Array:
                res = JSONObject.Type.ARRAY;
                break;
            case JsonType.Boolean:
                res = JSONObject.Type.BOOL;
                break;
            // All three numeric kinds map to NUMBER, so type cannot tell an integer from a
            // fraction; l and n make that distinction.
            case JsonType.Int:
            case JsonType.Long:
            case JsonType.Double:
                res = JSONObject.Type.NUMBER;
                break;
            case JsonType.Object:
                res = JSONObject.Type.OBJECT;
                break;
            case JsonType.String:
                res = JSONObject.Type.STRING;
                break;
        }
        return res;
    }

    /// <summary>
    /// 通过制定类型初始化
    /// </summary>
    /// <param name="t"></param>
    public JSONObject(JSONObject.Type t)
    {
        // NULL leaves the data typeless (None).
        LitJson.JsonType newT = JsonType.None;
        switch (t)
        {
            case JSONObject.Type.NULL:
                newT = JsonType.None;
                break;
            case JSONObject.Type.STRING:
                newT = JsonType.String;
                break;
            case JSONObject.Type.NUMBER:
                // A NUMBER node starts as a double, so its value reads through n, not l.
                newT = JsonType.Double;
                break;
            case JSONObject.Type.OBJECT:
                newT = JsonType.Object;
                break;
            case JSONObject.Type.ARRAY:
                newT = JsonType.Array;
                break;
            case JSONObject.Type.BOOL:
                newT = JsonType.Boolean;
                break;

        }
        // SetJsonType fixes the kind of an empty JsonData, so Add or AddField accept it before any
        // child exists.
        jsonData = new JsonData();
        jsonData.SetJsonType(newT);
    }
    /// <summary>
    /// 通过Bool初始化
    /// </summary>
    public JSONObject(bool b)
    {
        jsonData = new JsonData(b);
    }
    /// <summary>
    /// 通过double初始化
    /// </summary>
    /// <param name="f"></param>
    public JSONObject(double f)
    {
        jsonData = new JsonData(f);
    }
    /// <summary>
    /// 通过int初始化
    /// </summary>
    /// <param name="i"></param>
    public JSONObject(int i)
    {
        jsonData = new JsonData(i);
    }
    /// <summary>
    /// 通过long初始化
    /// </summary>
    /// <param name="i"></param>
    public JSONObject(long i)
    {
        jsonData = new JsonData(i);
    }
    /// <summary>
    /// 通过字符串字典初始化
    /// </summary>
    /// <param name="dic"></param>
    public JSONObject(Dictionary<string, string> dic)
    {
        jsonData = new JsonData();
        jsonData.SetJsonType(JsonType.Object);
        foreach (KeyValuePair<string, string> item in dic)
        {
            // Each entry becomes a string member under its key, e.g. {"monday":"one"} from a
            // single entry.
            jsonData[item.Key] = item.Value;
        }
    }
    /// <summary>
    /// 初始化为空
    /// </summary>
    public JSONObject()
    {
        // The node has no JSON kind yet, so type reports NULL until something sets one.
        jsonData = new LitJson.JsonData();
    }
    /// <summary>
    /// 通过string初始化
    /// </summary>
    /// <param name="str"></param>
    public JSONObject(string str)
    {
        // Null gives a typeless node rather than a null data reference.
        if (null == str)
        {
            jsonData = new LitJson.JsonData();
            return;
        }
        // Blank or whitespace-only text is kept as a string value holding that same text, without
        // attempting a parse.
        if (str.Trim() == "")
        {
            jsonData = new LitJson.JsonData(str);
            return;
        }
        try
        {
            // Parsing comes first, so JSON text becomes a tree; StringJson is the way to store a
            // literal string without parsing it.
            jsonData = LitJson.JsonMapper.ToObject(str);
        }
        catch
        {
            // If parsing throws, the raw text is kept as a string value; only if that also throws
            // is jsonData left null and an error logged.
            try
            {
                jsonData = new LitJson.JsonData(str);
            }
            catch
            {
                Debug.LogError("JSON FORMAT ERROR!");
            }
        }

    }
    /// <summary>
    /// 通过字符串初始化
    /// </summary>
    /// <param name="str"></param>
    public static JSONObject StringJson(string str)
    {
        // Null text gives a typeless node.
        if (str == null)
            return new JSONObject();
        JSONObject json = new JSONObject(JSONObject.Type.STRING);
        // The string converts to JsonData directly and replaces the placeholder string node
        // created on the line above.
        json.jsonData = str;
        return json;
    }
    /// <summary>
    /// 通过litJson的Data初始化
    /// </summary>
    /// <param name="data"></param>
    public JSONObject(JsonData data)
    {
        if (data == null)
        {
            jsonData = new LitJson.JsonData();
            return;
        }
        // The given JsonData reference itself is held, so changes made through this wrapper land
        // on that same object.
        jsonData = data;
    }


    /// <summary>
    /// 便于归档数组类型的下标方式
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public JSONObject this[int index]
    {
        get
        {
            // An index at or past Count yields null instead of throwing; the lookup itself goes
            // through the list view.
            if (null != jsonData && jsonData.Count > index)
            {
                return list[index];
            }
            return null;
        }
    }
    /// <summary>
    /// 通过Index获取数组项
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public JSONObject GetIndex(int index)
    {
        return this[index];
    }
    /// <summary>
    /// 便于归档Object类型的下标方式
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public JSONObject this[string index]
    {
        get
        {
            // Any exception from the lookup, for example for a key that is not present, is
            // swallowed and becomes null, so callers must null-check before reading e.g. .str.
            try
            {
                return jsonData.GetDictionary()[index];
            }
            catch
            {
                return null;
            }
        }
    }
    /// <summary>
    /// 字典转换
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, JSONObject> ToDictionary()
    {
        return jsonData.ToDirectory();
    }
    /// <summary>
    /// 获取JSON文本数据
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return print();
    }
    /// <summary>
    /// 打印JSON文本
    /// </summary>
    /// <returns></returns>
    public string print()
    {
        // Serializes through LitJson's ToJson; a null node prints as an empty string.
        if (null != jsonData)
        {
            return jsonData.ToJson();
        }
        return "";
    }
    /// <summary>
    /// 组合一个Object的API
    /// </summary>
    /// <param name="val"></param>
    public void AddField(bool val)
    {
        // The keyless AddField overloads append through Add, so they only work on ARRAY nodes.
        Add(new JSONObject(val));
    }
    /// <summary>
    /// 组合一个Object的API
    /// </summary>
    /// <param name="val"></param>
    public void AddField(double val)
    {
        Add(new JSONObject(val));
    }
    /// <summary>
    /// 组合一个Object的API
    /// </summary>
    /// <param name="val"></param>
    public void AddField(int val)
    {
        Add(new JSONObject(val));
    }
    /// <summary>
    /// 组合一个Object的API
    /// </summary>
    /// <param name="val"></param>
    public void AddField(string val)
    {
        // StringJson is used instead of the string constructor so the value is stored verbatim and
        // never parsed.
        Add(StringJson(val));
    }
    /// <summary>
    /// 组合一个Object的API
    /// </summary>
    /// <param name="val"></param>
    public void AddField(JSONObject val)
    {
        Add(val);
    }
    /// <summary>
    /// 往数组里面添加一个Json
    /// 注意：仅Array类型才可以添加
    /// </summary>
    /// <param name="obj">Object.</param>
    public void Add(JSONObject obj)
    {
        if (null != obj)
        {
            // Appending is allowed only on ARRAY nodes; any other kind logs an error and the data
            // stays unchanged.
            if (type != Type.ARRAY)
            {
                Debug.LogError("tried to add an object to a non-array JSONObject.");
            }
            else
            {
                // The child's own JsonData is added, then ResetList runs, as in the other mutators
                // here.
                jsonData.Add(obj.jsonData);
                jsonData.ResetList();
            }
        }
        else
        {
            Debug.LogError("ERROR! OBJ IS NULL,DO NOT TRY TO ADD A NULL VALUE.");
        }
    }
    /// <summary>
    /// 向Object添加Bool,添加子项的时候需要指定Key
    /// </summary>
    /// <param name="name"></param>
    /// <param name="val"></param>
    public void AddField(string name, bool val)
    {
        AddField(name, new JSONObject(val));
    }
    /// <summary>
    /// 向Object添加double,添加子项的时候需要指定Key
    /// </summary>
    /// <param name="name"></param>
    /// <param name="val"></param>
    public void AddField(string name, double val)
    {
        AddField(name, new JSONObject(val));
    }
    /// <summary>
    /// 向Object添加int,添加子项的时候需要指定Key
    /// </summary>
    /// <param name="name"></param>
    /// <param name="val"></param>
    public void AddField(string name, int val)
    {
        AddField(name, new JSONObject(val));
    }
    /// <summary>
    /// 向Object添加string,添加子项的时候需要指定Key
    /// </summary>
    /// <param name="name"></param>
    /// <param name="val"></param>
    public void AddField(string name, string val)
    {
        // Same verbatim-string rule as the keyless string overload.
        AddField(name, StringJson(val));
    }
    /// <summary>
    /// 向Object添加Json
    /// </summary>
    /// <param name="name"></param>
    /// <param name="obj"></param>
    public void AddField(string name, JSONObject obj)
    {
        if (null != obj)
        {
            // Only OBJECT nodes take keyed fields; other kinds get a warning, not an error, and
            // nothing is stored.
            if (type != Type.OBJECT)
            {
                Debug.LogWarning("tried to add a field to a non-object JSONObject.");
            }
            else
            {
                jsonData[name] = obj.jsonData;
                // Both resets run because a keyed write can change the key set as well as the
                // child list.
                jsonData.ResetKeys();
                jsonData.ResetList();
            }
        }
        else
        {
            Debug.LogError("ERROR! OBJ IS NULL,DO NOT TRY TO ADD A NULL VALUE.");
        }
    }

    /// <summary>
    /// 向下标方式向数组类型添加Json
    /// </summary>
    /// <param name="index"></param>
    /// <param name="obj"></param>
    public void SetField(int index, JSONObject obj)
    {
        if (null != obj)
        {
            if (type != Type.ARRAY)
            {
                Debug.LogWarning("tried to add a field to a non-ARRAY JSONObject.");
            }
            else
            {
                // Writes at the given position through the JsonData indexer, followed by the same
                // two resets as AddField.
                jsonData[index] = obj.jsonData;
                jsonData.ResetKeys();
                jsonData.ResetList();
            }
        }
        else
        {
            Debug.LogError("ERROR! OBJ IS NULL,DO NOT TRY TO ADD A NULL VALUE.");
        }
    }
    /// <summary>
    /// 设置Json项
    /// </summary>
    /// <param name="name"></param>
    /// <param name="obj"></param>
    public void SetField(string name, JSONObject obj)
    {
        // Identical to AddField(name, obj), including the OBJECT-only rule.
        AddField(name, obj);
    }
    /// <summary>
    /// 获取某个field的子项
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public JSONObject GetField(string name)
    {
        return this[name];
    }
    /// <summary>
    /// 是否含有某个Key的字段
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool HasField(string name)
    {
        // True only for an OBJECT node with a non-null name whose data contains that key; arrays
        // and scalars always give false.
        return ((Type.OBJECT == type) && (null != name) && (null != jsonData) && jsonData.ContainsKey(name));
    }
    /// <summary>
    /// 清空
    /// </summary>
    public void Clear()
    {
        jsonData.Clear();
    }
    /// <summary>
    /// 复制
    /// </summary>
    /// <returns></returns>
    public JSONObject Copy()
    {
        if (null == jsonData)
            return null;
        // The copy is parsed anew from the printed text, so it does not hold this node's jsonData
        // reference.
        return new JSONObject(print());
    }
}

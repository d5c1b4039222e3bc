/*
 * Shows two ways of writing and reading JSON files from UI callbacks. The first builds a
 * JSONObject tree, saves it to example.json and reads it back field by field. The second
 * round-trips a serializable class through Unity's JsonUtility into class.json. Awake must run
 * first, since it sets both file paths and finds the Text that every handler writes its result
 * into. Each loader checks that its file exists and otherwise asks the user to create it, and all
 * handlers share the disk through SaveFile and LoadFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class CreateJson : MonoBehaviour
{
    public Text m_text;
    string json_path = "";
    string class_json_path = "";

    /// <summary>
    /// Serialized by JsonUtility through its public fields; CreateJsonByClass fills all three
    /// before writing.
    /// </summary>
    [System.Serializable]
    public class json_class
    {
        public string str;
        public int int_num;
        public List<int> m_list;
    }

	void Awake () {
        // Both paths sit under Application.dataPath, so they resolve to different folders in the
        // editor and in a built player.
        json_path = Application.dataPath + "/LitJson/Example/CreateJson/example.json";
        class_json_path = Application.dataPath + "/LitJson/Example/CreateJson/class.json";
        m_text = GameObject.Find("lb_text").GetComponent<Text>();
    }

	void Start () {
	}

    void Update()
    {
    }

    public void CreateStringJson()
    {
        if (File.Exists(json_path))
            File.Delete(json_path);

        // The root must be created as OBJECT, because keyed AddField only stores values on an
        // object node and only logs a warning otherwise.
        JSONObject json_object = new JSONObject(JSONObject.Type.OBJECT);

        json_object.AddField("string", "This is string");
        json_object.AddField("int", 2222);
        json_object.AddField("bool", true);
        // 3.14 is a double literal, so this field and the next use the double overload and must be
        // read back through n.
        json_object.AddField("float", 3.14);
        json_object.AddField("double", 3.14);

        // Items are appended with Add, which accepts them only because this node was created as
        // ARRAY.
        JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
        // These items go through the string constructor's parse-or-fallback path and must end up
        // as string values, since LoadFromJson reads each one with str.
        JSONObject jStr = new JSONObject("this is list");
        JSONObject jMon = new JSONObject("Monday");
        JSONObject jTur = new JSONObject("Tursday");
        JSONObject jWen = new JSONObject("Wensday");
        list.Add(jStr);
        list.Add(jMon);
        list.Add(jTur);
        list.Add(jWen);
        json_object.AddField("list", list);

        Dictionary<string, string> myDict = new Dictionary<string, string>();
        myDict.Add("monday", "one");
        myDict.Add("Tursday", "two");
        myDict.Add("Wensday", "three");

        // The dictionary constructor builds an OBJECT node with one string member per entry.
        JSONObject dict = new JSONObject(myDict);

        json_object.AddField("dict", dict);
        
        SaveFile(json_path, json_object.ToString());
    }

    public void LoadFromJson()
    {
        string all_string = "";
        if (!File.Exists(json_path))
        {
            m_text.text = "Please create json first";
            return;
        }

        
        // The whole file is parsed back into a tree, and each accessor below must match the stored
        // kind: int goes through l, float and double through n, or the read logs an error and
        // gives 0.
        JSONObject json_object = new JSONObject(LoadFile(json_path));
        if (json_object.HasField("string"))
        {
            all_string += "Show The base Type : \n";
            all_string += "string is: " + json_object["string"].str + ";\t";
        }
        // Unlike string, list and dict, these scalars are read without a HasField check, so the
        // file must contain them.
        all_string += "int value is :" + json_object["int"].l + ";\t";
        all_string += "bool value is : " + json_object["bool"].b + ";\t";
        all_string += "float value is : " + json_object["float"].n + ";\t";
        all_string += "double value is : " + json_object["double"].n + ";\n\n";

        if (json_object.HasField("list"))
        {
            all_string += " show the list : \n the list count is ";
            JSONObject list = json_object["list"];
            all_string += list.list.Count;
            // list.list.Count and list[i] both read the same child list of the array node.
            for (int i = 0; i < list.list.Count; i++)
            {
                all_string += "List[" + i + "] is " + list[i].str + "\t";
            }
        }
        all_string += "\n\n";

        if (json_object.HasField("dict"))
        {
            // Every value was written as a string, so str is the right accessor for each entry.
            Dictionary<string, JSONObject> dict = json_object["dict"].ToDictionary();
            all_string += " show the dict : \n";
            foreach (KeyValuePair<string, JSONObject> item in dict)
            {
                all_string += (item.Key + " is :" + item.Value.str + "\n");
            }
        }
        
        m_text.text = all_string;
    }

    public void CreateJsonByClass()
    {
        json_class json_class_object = new json_class() { str = "str", int_num = 2222 };
        json_class_object.m_list = new List<int> { 1, 2, 3, 4 };
        // JsonUtility writes the public fields, giving text such as
        // {"str":"str","int_num":2222,"m_list":[1,2,3,4]} for these values.
        string _json = JsonUtility.ToJson(json_class_object);
        m_text.text = _json;      
        SaveFile(class_json_path, _json);
    }

    public void LoadJsonFromClass()
    {
        if (!File.Exists(class_json_path))
        {
            m_text.text = "Please create Class json first";
            return;
        }
        // Deserializing and then re-serializing shows which fields survived the round trip through
        // the file.
        json_class _object = JsonUtility.FromJson<json_class>(LoadFile(class_json_path));
        m_text.text = "class  is " + JsonUtility.ToJson(_object);
    }

    public int SaveFile(string file_name, string content)
    {
        // Append is false, so an existing file is overwritten; WriteLine adds a trailing newline
        // after the content, and the method returns 0 in every case.
        StreamWriter writer = new StreamWriter(file_name, false);
        writer.WriteLine(content);
        writer.Close();
        return 0;
    }

    public static void DeleteFile(string file_name)
    {
        // A missing file is a no-op rather than an error.
        if (!File.Exists(file_name))
            return;

        File.Delete(file_name);
    }

    public static string LoadFile(string file_name)
    {
        // Reads the whole file in one call; callers check File.Exists first because opening a
        // missing file throws.
        StreamReader reader = new StreamReader(file_name);
        string res = reader.ReadToEnd();
        reader.Close();

        return res;
    }
}

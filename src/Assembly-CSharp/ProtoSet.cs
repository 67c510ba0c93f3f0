/*
 * Loads an array of prototypes from a JSON resource and fills each public field by reflection. The
 * loaded entries are indexed by ID for Select. Preload is re-run on every entry when the language
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

public class ProtoSet<T> where T : Proto, new()
{
	public T[] dataArray;

	protected Dictionary<int, int> dataIndices;

	private static readonly JsonSerializerOptions options = new JsonSerializerOptions
	{
		IncludeFields = true,
		Converters = { new JsonStringEnumConverter() }
	};

	public void LoadFromResource(string path)
	{
		TextAsset textAsset = Resources.Load<TextAsset>(path);
		List<T> list = new List<T>();
		// A missing resource yields an empty array rather than an error.
		if (textAsset != null)
		{
			using (JsonDocument jsonDocument = JsonDocument.Parse(textAsset.text))
			{
				foreach (JsonElement elem in jsonDocument.RootElement.EnumerateArray())
				{
					T proto = new T();
					ProtoSet<T>.Fill(proto, elem);
					list.Add(proto);
				}
			}
		}
		this.dataArray = list.ToArray();
		this.OnAfterLoad();
		Localization.OnLanguageChange += (Language language) => Array.ForEach(this.dataArray, (T proto) => proto.Preload()); // the names follow the language shown
	}

	public virtual void OnAfterLoad()
	{
		this.dataIndices = new Dictionary<int, int>();
		for (int i = 0; i < this.dataArray.Length; i++)
		{
			// With duplicate IDs the later entry wins, so Select returns the last one.
			this.dataIndices[this.dataArray[i].ID] = i;
		}
		for (int j = 0; j < this.dataArray.Length; j++)
		{
			this.dataArray[j].Preload();
		}
	}

	public T Select(int id)
	{
		int num;
		if (this.dataIndices != null && this.dataIndices.TryGetValue(id, out num))
		{
			return this.dataArray[num];
		}
		// Returns null for an unknown ID or before any load.
		return null;
	}

	private static void Fill(object obj, JsonElement elem)
	{
		Type type = obj.GetType();
		foreach (JsonProperty jsonProperty in elem.EnumerateObject())
		{
			// Every JSON property must match a public field name exactly, or loading throws.
			FieldInfo field = type.GetField(jsonProperty.Name);
			if (field == null)
			{
				throw new FormatException(type.Name + " has no field " + jsonProperty.Name);
			}
			Type fieldType = field.FieldType;
			if (jsonProperty.Value.ValueKind == JsonValueKind.Object)
			{
				// Nested objects are filled into the existing value or a new instance. For struct
				// fields, GetValue returns a boxed copy, so SetValue is needed to store the
				// result.
				object sub = field.GetValue(obj) ?? Activator.CreateInstance(fieldType);
				ProtoSet<T>.Fill(sub, jsonProperty.Value);
				field.SetValue(obj, sub);
			}
			else if (fieldType.IsEnum && jsonProperty.Value.ValueKind == JsonValueKind.String)
			{
				// Enum strings are parsed by name; all other values go through the serializer with
				// field support and string enums.
				field.SetValue(obj, Enum.Parse(fieldType, jsonProperty.Value.GetString()));
			}
			else
			{
				field.SetValue(obj, jsonProperty.Value.Deserialize(fieldType, ProtoSet<T>.options));
			}
		}
	}
}

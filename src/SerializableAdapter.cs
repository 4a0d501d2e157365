/*
 * Wraps an object so BinaryFormatter can write it even when its type is not marked serializable.
 * It stores the object's full type name plus each public property's value under that property's
 * name. On read, the private serialization constructor creates an instance of that type by name
 * from the executing assembly. It then copies back only writable properties of type int, double,
 * string, bool, float, long or an enum; other properties keep what the default constructor gave
 * them. The static helpers write and read such data to files or byte arrays and unwrap the adapter
 * on the way back.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

// have to convert each struct to iSerializable before use
[Serializable]
public class SerializableAdapter : ISerializable
{
	[NonSerialized] private object obj;									// target object

	//-----------------------------------------------------
	//Constructor - SerializationObject
	public SerializableAdapter(object o)
	{
		this.obj = o;
	}

	//-----------------------------------------------------
	//Custom Deserializtion function - SerializationObject
	private SerializableAdapter(SerializationInfo info, StreamingContext context)
	{
		// The named type must be found in this assembly and be constructible without arguments;
		// otherwise the next line fails.
		obj = Assembly.GetExecutingAssembly().CreateInstance(info.GetString("class"));
		PropertyInfo[] propertyInfo = obj.GetType().GetProperties();
		
		foreach (PropertyInfo prop in propertyInfo)
		{
			// Read-only properties were written out but cannot be set, so they are skipped.
			if (!prop.CanWrite)
			{
				continue;
			}
			if (prop.PropertyType == typeof(int))
			{
				// Each typed getter throws if the name is absent from the stream, e.g. when a
				// settable property has been added to the class since the data was written.
				prop.SetValue(obj, info.GetInt32(prop.Name), null);
			}
			else if (prop.PropertyType == typeof(double))
			{
				prop.SetValue(obj, info.GetDouble(prop.Name), null);
			}
			else if (prop.PropertyType == typeof(string))
			{
				prop.SetValue(obj, info.GetString(prop.Name), null);
			}
			else if (prop.PropertyType == typeof(bool))
			{
				prop.SetValue(obj, info.GetBoolean(prop.Name), null);
			}
			else if (prop.PropertyType == typeof(float))
			{
				prop.SetValue(obj, info.GetSingle(prop.Name), null);
			}
			else if (prop.PropertyType == typeof(long))
			{
				prop.SetValue(obj, info.GetInt64(prop.Name), null);
			}
			else if (prop.PropertyType.IsEnum)
			{
				prop.SetValue(obj, info.GetValue(prop.Name, prop.PropertyType), null);
			}
		}
	}

	//-----------------------------------------------------
	//Custom Serializtion function - SerializationObject
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("class", obj.GetType().FullName);
		PropertyInfo[] propertyInfo = obj.GetType().GetProperties();

		foreach (PropertyInfo prop in propertyInfo)
		{
			try
			{
				// Values are added as plain objects; a getter that throws, such as an indexer that
				// needs arguments, is printed and the property is left out.
				info.AddValue(prop.Name, prop.GetValue(obj, null));
			}
			catch (Exception ex)
			{
                Console.WriteLine(ex.ToString());
			}
		}
    }

	//-----------------------------------------------------
	// target object 의 getter
	public object Obj { get { return this.obj; } }

	//-----------------------------------------------------
	// 파일로 쓰기
	public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
	{
		// In append mode a second graph is written after the existing data; ReadFromBinaryFile
		// reads back only the first graph.
		using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
		{
			// The check uses the declared type T, not the runtime type of the value; serializable
			// types are written directly without the adapter.
			if (typeof(T).IsSerializable)
			{
				var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, objectToWrite);
			}
			else
			{
				SerializableAdapter sa = new SerializableAdapter(objectToWrite);
				var binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, sa);
			}
		}
	}

	//-----------------------------------------------------
	// 파일에서 읽기
	public static T ReadFromBinaryFile<T>(string filePath)
	{
		using (Stream stream = File.Open(filePath, FileMode.Open))
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			object o = binaryFormatter.Deserialize(stream);

			// Both forms are accepted, so files from either branch read back the same way; the
			// cast throws InvalidCastException if the stored type is not T.
			if (o is SerializableAdapter)
			{
				return (T)(o as SerializableAdapter).Obj;
			}
			
			return (T)o;
		}
	}

	//-----------------------------------------------------
	// byte 로 변환
	public static byte[] Serialize(object o)
	{
		// Serialize always wraps, even serializable objects, which matches Deserialize casting to
		// the adapter unconditionally.
		MemoryStream memStream = new MemoryStream();
		BinaryFormatter binarySerializer = new BinaryFormatter();

		binarySerializer.Serialize(memStream, new SerializableAdapter(o));
		return memStream.ToArray();
	}

	//-----------------------------------------------------
	// byte에서 로드
	public static object Deserialize(byte[] b)
	{
		MemoryStream memStream = new MemoryStream(b);
		BinaryFormatter binaryDeserializer = new BinaryFormatter();

		memStream.Position = 0;
		return ((SerializableAdapter)binaryDeserializer.Deserialize(memStream)).Obj;
	}
}

/*
 * Wraps a single value (null, text, bool, number, Color, an array as List<object> or an object as
 * List<VJsonPair>) and turns it into JSON-like text. Encode picks a format by the value's exact
 * runtime type and recurses through nested lists, pairs and wrapped elements. The two Add
 * overloads grow an empty element into an object or an array on first use. Indexers and Read walk
 * into that structure, and the as* methods convert a leaf to a CLR value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALVARO
{
	/// <summary>
	/// 键值对节点
	/// </summary>
	public class VJsonPair
	{
		/// <summary>
		/// Starts as "" so a pair built without a key still encodes as "".
		/// </summary>
		public string Key = "";
		/// <summary>
		/// Can hold anything Encode accepts, including a nested VJsonElement, which is returned as
		/// is by Read.
		/// </summary>
		public object Value;
	}
	/// <summary>
	/// Json解析异常
	/// </summary>
	public class VJsonDecodeException : Exception
	{
		public VJsonDecodeException(string message)
			: base(message)
		{
		}
	}
	/// <summary>
	/// Json节点对象
	/// </summary>
	public class VJsonElement
	{
		/// <summary>
		/// The shape of this value decides which members work: indexers and Length need
		/// List&lt;object&gt;, while Read needs List&lt;VJsonPair&gt;.
		/// </summary>
		private object m_obj;
		/// <summary>
		/// 构造函数
		/// </summary>
		public VJsonElement()
		{
			m_obj = null;
		}
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="obj">值</param>
		public VJsonElement(object obj)
		{
			m_obj = obj;
		}
		/// <summary>
		/// 获取节点类型
		/// </summary>
		/// <returns></returns>
		public Type GetElementType()
		{
			// An empty element has no value here, so this call throws NullReferenceException.
			return m_obj.GetType();
		}
		/// <summary>
		/// 转换为可打印的字符串
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Encode(m_obj);
		}
		/// <summary>
		/// 转换为可打印的字符串
		/// </summary>
		/// <returns></returns>
		private static string Encode(object obj)
		{
			// Types are matched exactly with GetType(), so derived types and unlisted ones such as
			// decimal or ulong fall through to the exception at the end.
			if (obj == null)
			{
				return "null";
			}
			else if (obj.GetType() == typeof(string))
			{
				return "\"" + EscapeString(obj.ToString()) + "\"";
			}
			else if (obj.GetType() == typeof(bool))
			{
				return (bool)obj ? "true" : "false";
			}
			else if (obj.GetType() == typeof(float))//real number
			{
				return ((float)obj).ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (obj.GetType() == typeof(double))
			{
				return ((double)obj).ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else if (obj.GetType() == typeof(int) || obj.GetType() == typeof(uint) ||
				obj.GetType() == typeof(Int16) || obj.GetType() == typeof(UInt16) ||
				obj.GetType() == typeof(long) ||
				obj.GetType() == typeof(byte) || obj.GetType() == typeof(sbyte))
			{
				return obj.ToString();
			}
			else if (obj.GetType() == typeof(System.Drawing.Color))
			{
				System.Drawing.Color cr = (System.Drawing.Color)obj;
				string s = System.Drawing.ColorTranslator.ToHtml(cr);
				if (s[0] == '#')
					return s;
				// Named colours that are not in #RRGGBB form get a "$" prefix to tell them apart
				// from plain strings.
				return "$" + s;
			}
			else if (obj.GetType() == typeof(VJsonElement))
			{
				// This calls the overridden ToString, which encodes the wrapped value in turn.
				return obj.ToString();
			}
			else if (obj.GetType() == typeof(List<object>))
			{
				return EncodeList(obj as List<object>);
			}
			else if (obj.GetType() == typeof(List<VJsonPair>))
			{
				return EncodeElement(obj as List<VJsonPair>);
			}
			else if (obj.GetType() == typeof(VJsonElement[]))
			{
				// Array covariance lets a VJsonElement[] or string[] be read as object[], so
				// neither array is copied.
				return EncodeArray(obj as object[]);
			}
			else if (obj.GetType() == typeof(string[]))
			{
				return EncodeArray(obj as object[]);
			}

			throw new VJsonDecodeException("unknown object type!");
		}
		/// <summary>
		/// 忽略双引号
		/// </summary>
		/// <param name="text">要忽略的字符串</param>
		/// <returns>忽略后的字符串</returns>
		private static string EscapeString(string text)
		{
			// Only double quotes get a backslash; every other character is copied as it is.
			return text.Replace("\"", "\\\"");
		}
		/// <summary>
		/// 从数组转换为可打印的字符串
		/// </summary>
		/// <param name="arr"></param>
		/// <returns></returns>
		private static string EncodeArray(object[] arr)
		{
			StringBuilder sb = new StringBuilder(1024);
			int i = 0;
			sb.Append("[");
			foreach (object obj in arr)
			{
				// A comma goes before every element except the first. A list of 1, "a" and null
				// encodes as [1,"a",null], and an empty one as [].
				if (i > 0)
				{
					sb.Append(",");
				}
				sb.Append(Encode(obj));
				i++;
			}
			sb.Append("]");
			return sb.ToString();
		}
		/// <summary>
		/// 从成员为VJsonElement构成的列表转换为可打印的字符串
		/// </summary>
		/// <param name="lstEle">列表</param>
		/// <returns>节点转换后的字符串</returns>
		private static string EncodeList(List<object> lstEle)
		{
			return EncodeArray(lstEle.ToArray());
		}
		/// <summary>
		/// 从VJsonPair对象转换为可打印的字符串
		/// </summary>
		/// <param name="lstKV">VJsonPair对象</param>
		/// <returns>VJsonPair对象转换后的字符串</returns>
		private static string EncodeElement(List<VJsonPair> lstKV)
		{
			StringBuilder sb = new StringBuilder(1024);
			int i = 0;
			sb.Append("{");
			foreach (VJsonPair p in lstKV)
			{
				// Pairs are written in insertion order, so a single pair with key k and value 1
				// gives {"k":1}.
				if ((++i) > 1)
				{
					sb.Append(",");
				}
				sb.Append("\"" + EscapeString(p.Key) + "\":");
				sb.Append(Encode(p.Value));
			}
			sb.Append("}");
			return sb.ToString();
		}
		/// <summary>
		/// 转换为list类型
		/// </summary>
		/// <returns></returns>
		public List<object> ToList()
		{
			if (m_obj == null)
				return null;
			// Any non-array value also gives null here, because the as cast fails instead of
			// throwing.
			return m_obj as List<object>;
		}
		/// <summary>
		/// 转换为VJsonPair类型
		/// </summary>
		/// <returns></returns>
		public List<VJsonPair> ToListPair()
		{
			if (m_obj == null)
				return null;
			return m_obj as List<VJsonPair>;
		}
		/// <summary>
		/// 获取指定下标的元素
		/// </summary>
		/// <param name="index">下标</param>
		/// <returns></returns>
		public VJsonElement this[int index]
		{
			get
			{
				List<object> lstBody;
				lstBody = m_obj as List<object>;
				if (lstBody == null)
				{
					throw new VJsonDecodeException("object is not a valid array!");
				}
				// An index outside the list throws ArgumentOutOfRangeException.
				object val = lstBody[index];

				if (val is VJsonElement)
				{
					return val as VJsonElement;
				}
				else
				{
					// A wrapped list shares its reference with the stored item, so an Add on the
					// result changes this array. A null item gets a new list that stays in the
					// wrapper only.
					return new VJsonElement(val);
				}
			}
		}
		/// <summary>
		/// 是否为空
		/// </summary>
		/// <returns>空 true 不空 false</returns>
		public bool IsNull
		{
			get
			{
				return m_obj == null;
			}
		}
		/// <summary>
		/// 是否不为空
		/// </summary>
		/// <returns>不空 true 空 false</returns>
		public bool IsNotNull
		{
			get
			{
				return m_obj != null;
			}
		}

		
		/// <summary>
		/// 获取列表成员个数
		/// </summary>
		/// <returns></returns>
		public int Length
		{
			get
			{
				List<object> lstBody;
				lstBody = m_obj as List<object>;
				if (lstBody == null)
				{
					throw new VJsonDecodeException("object is not a valid array!");
				}
				return lstBody.Count;
			}
		}
		/// <summary>
		/// 在当前对象(应该为VJsonPair或者VJsonPair元素构成的数组)中添加一个原子对象
		/// </summary>
		/// <param name="key">key名字</param>
		/// <param name="value">元素的值</param>
		/// <returns>当前对象</returns>
		public VJsonElement Add(string key, object value)
		{
			// An empty element becomes an object on its first keyed Add.
			if (m_obj == null)
				m_obj = new List<VJsonPair>();
			
			List<VJsonPair> lstVJsonPair = m_obj as List<VJsonPair>;
			if (lstVJsonPair != null)
			{//make it 1 key only
				// Keys stay unique: a repeated key overwrites the stored value in place and keeps
				// the original order.
				VJsonPair item = lstVJsonPair.Find(x => x.Key == key);
				if (item != null && item.Key == key)
				{//to reset value
					item.Value = value;
					return this;
				}
				item = new VJsonPair();

				item.Key = key;
				item.Value = value;
				lstVJsonPair.Add(item);
				return this;
			}

			// On an array, the pair goes in as a new one-pair element. Any other value makes
			// lstBody null, so the next Add call throws NullReferenceException.
			List<object> lstBody = m_obj as List<object>;
			VJsonElement ele = new VJsonElement();
			ele.Add(key, value);
			lstBody.Add(ele);
			return this;

		}
		/// <summary>
		/// 在当前对象(应该为VJsonPair元素构成的数组)中添加一个对象
		/// </summary>
		/// <param name="value">元素的值</param>
		/// <returns>当前对象</returns>
		public VJsonElement Add(object value)
		{
			// An empty element becomes an array here, but an object (pair list) is rejected below.
			if (m_obj == null)
				m_obj = new List<object>();
			List<object> lstBody;
			lstBody = m_obj as List<object>;
			if (lstBody == null)
			{
				throw new VJsonDecodeException("object is not a valid array!");
			}
			lstBody.Add(value);
			return this;
		}
		/// <summary>
		/// 读对应的字符串数据,如果没有返回一个默认值
		/// </summary>
		/// <param name="key">字段/键值</param>
		/// <param name="defaultValue">默认值如果没有的话</param>
		/// <returns>相应的字符串</returns>
		public VJsonElement Read(string key, VJsonElement defaultValue)
		{
			List<VJsonPair> lstVJsonPair;
			lstVJsonPair = m_obj as List<VJsonPair>;
			// Any non-object value throws here, an empty element included.
			if (lstVJsonPair == null)
			{
				throw new VJsonDecodeException("object is not a valid element!");
			}
			VJsonPair item = lstVJsonPair.Find(x => x.Key == key);
			if (item != null && item.Key == key)
			{
				// A key stored with a null value reads the same as a missing key.
				if (item.Value == null)
					return defaultValue;
				if (item.Value.GetType() == typeof(VJsonElement))
				{
					return item.Value as VJsonElement;
				}
				else
				{
					return new VJsonElement(item.Value);
				}
			}
			return defaultValue;
		}
		/// <summary>
		/// 获取属性
		/// </summary>
		/// <param name="key">属性key</param>
		/// <returns>VjsonElement对象</returns>
		public VJsonElement this[string key]
		{
			get
			{
				// A missing key gives an empty element, so chained lookups read as null rather
				// than throw.
				return Read(key, new VJsonElement());
			}
		}

		public bool asBoolean()
		{
			if (m_obj == null)
				return false;
			if (m_obj is bool)
				return Convert.ToBoolean(m_obj);
			// Text counts as true only for "true" or "T" in any case, so "t" is true and "yes" is
			// false.
			if (m_obj is string)
				return m_obj.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase)
					|| m_obj.ToString().Equals("T", StringComparison.InvariantCultureIgnoreCase);
			// An int counts as true only when positive. Other numeric types, such as double or
			// long, fall through to the exception.
			if (m_obj is int)
				return Convert.ToInt32(m_obj) > 0;

			throw new VJsonDecodeException("type mismatch!");
		}

		public int asInt32()
		{
			if (m_obj == null)
				return 0;
			// Only int, bool and numeric text convert; "12" gives 12, while a stored double or
			// long throws.
			if (m_obj is int)
				return (int)m_obj;
			if (m_obj is bool)
				return (bool)m_obj ? 1 : 0;
			// Convert.ToInt32 throws on non-numeric text.
			if (m_obj is string)
				return Convert.ToInt32(m_obj);
			throw new VJsonDecodeException("type mismatch!");
		}
		public System.Drawing.Color asColor()
		{
			// An empty element is neither a Color nor text, so it throws.
			if (m_obj is System.Drawing.Color)
				return (System.Drawing.Color)m_obj;
			if (m_obj is string)
			{
				string s = m_obj as string;
				// Only "#" strings are parsed as colours; "$" names written by Encode, and an
				// empty string, throw.
				if (s[0] == '#')
					return System.Drawing.ColorTranslator.FromHtml(s);
			}
			throw new VJsonDecodeException("type mismatch!");
		}
		public double asDouble()
		{
			if (m_obj == null)
				return 0.0;
			// Floats and longs are not accepted and throw. Text is parsed with the invariant
			// culture, so "1.5" gives 1.5 on any system.
			if (m_obj is int)
				return (int)m_obj;
			if (m_obj is bool)
				return ((bool)m_obj) ? 1 : 0;
			if (m_obj is double)
				return (double)m_obj;
			if (m_obj is string)
				return (double)Convert.ToDouble(m_obj, System.Globalization.CultureInfo.InvariantCulture);
			throw new VJsonDecodeException("type mismatch!");
		}
		public string asString()
		{
			// An empty element gives null here, while ReadText gives "".
			if (m_obj == null)
				return null;
			if (m_obj is string)
				return m_obj as string;
			// Non-string values come back in their encoded JSON form.
			return ToString();
		}
		public string ReadText()
		{
			if (m_obj == null)
				return "";
			if (m_obj is string)
				return m_obj as string;
			// An int gives the same text as asString, but a bool differs: Convert.ToString gives
			// "True" here, while asString gives "true".
			if (m_obj is int)
				return Convert.ToString(m_obj);
			if (m_obj is bool)
				return Convert.ToString(m_obj);
			return ToString();
		}
		public object asObject()
		{
			// Returns the stored reference itself, so changes to a returned list change this
			// element.
			return m_obj;
		}
	}
}

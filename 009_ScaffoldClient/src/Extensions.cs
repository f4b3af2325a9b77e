/*
 * Wraps JavaScriptSerializer, with its length limit raised to int.MaxValue, to turn objects into
 * JSON text and back; the Type-based overload builds the generic Deserialize call for a type known
 * only at run time and caches it per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Scaffold.Client
{
	internal static class Extensions
	{
		public static string ToJson(this object obj)
		{
			var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			return ser.Serialize(obj);
		}

		public static object FromJson<T>(this string json)
		{
			var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			return ser.Deserialize<T>(json);
		}

		static Dictionary<Type, MethodInfo> DeserializeMethods = new Dictionary<Type, MethodInfo>();
		static object DeserializeMethodsLock = new object();
		public static object FromJson(this string json, Type objectType)
		{
			MethodInfo deserialize;
			lock (DeserializeMethodsLock)
			{
				if (!DeserializeMethods.TryGetValue(objectType, out deserialize))
				{
					// Picks the first public serializer method with one generic argument and a
					// single string parameter, closes it over objectType and stores it under the
					// lock, so each type is resolved once.
					deserialize = (from m in typeof(JavaScriptSerializer).GetMethods()
								   where m.IsGenericMethod ||
										 m.ReturnType == typeof(object)
								   let ga = m.GetGenericArguments()
								   where ga.Length == 1
								   let ps = m.GetParameters()
								   where ps.Length == 1 &&
										 ps[0].ParameterType == typeof(string)
								   select m).First().MakeGenericMethod(objectType);

					DeserializeMethods.Add(objectType, deserialize);
				}
			}

			var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			return deserialize.Invoke(ser, new object[] { json });
		}
	}
}

/*
 * Turns a typed call on an interface, written as a lambda such as x => x.Add(1, 2), into an HTTP
 * POST to the base URL plus "/" plus the method name. Arguments are evaluated locally and sent by
 * parameter name as form fields or one JSON object, and the response text is parsed from JSON when
 * a result is expected. Static settings on the non-generic base govern timeouts, redirects and the
 * default encoding, and the async overloads run the same path on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.IO;
using System.Web;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace Scaffold.Client
{
	/// <summary>
	/// Represents the content type that is used when sending data.
	/// </summary>
	public enum RequestContentType
	{
		/// <summary>
		/// Parameters in the format of "key1=val1&key2=val2"
		/// </summary>
		UrlEncoded,
		/// <summary>
		/// Parameters in the format of a JSON object ("{ 'key1':val1, 'key2':val2 }")
		/// </summary>
		ScaffoldJson,
	}

	/// <summary>
	/// Settings shared by every ServiceClient&lt;TInterface&gt;; they are read at request time, so
	/// changes affect requests made afterwards.
	/// </summary>
	public abstract class ServiceClient
	{
		/// <summary>
		/// Gets or sets a value that is used to detect redirects into an infinite loop
		/// when following redirects. By default, ServiceClient will handle redirects using
		/// the Location header.
		/// </summary>
		public static bool TerminateRedirectLoops { get; set; }
		/// <summary>
		/// Gets or sets the maximum number of redirects to process by following a Location header.
		/// </summary>
		public static int RedirectThreshold { get; set; }
		/// <summary>
		/// Gets or sets the timeout on all requests. If this value is null, the
		/// timeout is infinite. By default, the value is null.
		/// </summary>
		public static TimeSpan? RequestTimeout { get; set; }
		/// <summary>
		/// Gets or sets the default request content type of new ServiceClient objects.
		/// </summary>
		public static RequestContentType DefaultRequestContentType { get; set; }

		/// <summary>
		/// Defaults: loop detection on, at most 25 followed redirects, no timeout, JSON bodies.
		/// </summary>
		static ServiceClient()
		{
			TerminateRedirectLoops = true;
			RedirectThreshold = 25;
			RequestTimeout = null;
			DefaultRequestContentType = RequestContentType.ScaffoldJson;
		}
	}

	/// <summary>
	/// Only the method name, parameter names and argument values are taken from the lambda; the
	/// interface method itself is not run locally.
	/// </summary>
	public class ServiceClient<TInterface> : ServiceClient
	{
		public readonly string Url;
		public readonly RequestContentType RequestContentType;

		public ServiceClient(string url)
			: this(url, DefaultRequestContentType)
		{
		}

		public ServiceClient(string url, RequestContentType requestContentType)
		{
			Url = url;
			RequestContentType = requestContentType;
		}

		public void Invoke(Expression<Action<TInterface>> expression)
		{
			ExtrapolateRequest(expression);
		}

		public TResult Invoke<TResult>(Expression<Func<TInterface, TResult>> expression)
		{
			var jsonResponse = ExtrapolateRequest(expression);
			try
			{
				// FromJson returns object, hence the cast; a body that fails to parse is reported
				// with the whole response text and the parser error as inner exception.
				return (TResult)jsonResponse.FromJson<TResult>();
			}
			catch (Exception ex)
			{
				throw new Exception("Could not parse JSON:\n\n" + jsonResponse, ex);
			}
		}

		public void AsyncInvoke(Expression<Action<TInterface>> expression)
		{
			AsyncInvoke(expression, null, null);
		}

		public void AsyncInvoke(Expression<Action<TInterface>> expression, Action onFinish)
		{
			AsyncInvoke(expression, onFinish, null);
		}

		public void AsyncInvoke(Expression<Action<TInterface>> expression, Action<Exception> onException)
		{
			AsyncInvoke(expression, null, onException);
		}

		/// <summary>
		/// Starts a new thread and returns at once; on failure onException runs on that thread and
		/// onFinish is skipped, otherwise onFinish runs there. Either callback may be null.
		/// </summary>
		public void AsyncInvoke(Expression<Action<TInterface>> expression, Action onFinish, Action<Exception> onException)
		{
			new Thread(delegate()
			{
				try
				{
					Invoke(expression);
				}
				catch (Exception ex)
				{
					if (onException != null) onException(ex);
					return;
				}
				if (onFinish != null) onFinish();
			}).Start();
		}

		public void AsyncInvoke<TResult>(Expression<Func<TInterface, TResult>> expression)
		{
			AsyncInvoke(expression, null, null);
		}

		public void AsyncInvoke<TResult>(Expression<Func<TInterface, TResult>> expression, Action<TResult> onFinish)
		{
			AsyncInvoke(expression, onFinish, null);
		}

		public void AsyncInvoke<TResult>(Expression<Func<TInterface, TResult>> expression, Action<Exception> onException)
		{
			AsyncInvoke(expression, null, onException);
		}

		/// <summary>
		/// On failure the default result is not delivered; onFinish only sees a parsed value.
		/// </summary>
		public void AsyncInvoke<TResult>(Expression<Func<TInterface, TResult>> expression, Action<TResult> onFinish, Action<Exception> onException)
		{
			new Thread(delegate()
			{
				TResult result = default(TResult);
				try
				{
					result = Invoke(expression);
				}
				catch (Exception ex)
				{
					if (onException != null) onException(ex);
					return;
				}
				if (onFinish != null) onFinish(result);
			}).Start();
		}

		internal string ExtrapolateRequest(Expression expression)
		{
			// The casts require a lambda whose body is one method call; any other shape throws
			// InvalidCastException here.
			var lambda = (LambdaExpression)expression;
			var methodcall = (MethodCallExpression)lambda.Body;

			var method = methodcall.Method;
			var parameters = method.GetParameters();
			var argumentValues = new object[methodcall.Arguments.Count];
			// Values are computed before sending, so x => x.Find(a + 1) with a = 4 sends 5.
			for (int i = 0; i < methodcall.Arguments.Count; i++)
			{
				argumentValues[i] = EvaluateArgument(methodcall.Arguments[i]);
			}

			switch (RequestContentType)
			{
				// For Find(string name, int count) called with ("a b", 3) this yields name=a+b and
				// count=3, joined with & in PerformRequest.
				case RequestContentType.UrlEncoded:
					var strParams = new List<string>();
					for (int i = 0; i < parameters.Length; i++)
					{
						var param = parameters[i];
						if (param.ParameterType == typeof(string))
						{
							// String arguments are sent as they are, a null one as an empty value.
							// Every other type is sent as JSON text.
							strParams.Add(param.Name + "=" + HttpUtility.UrlEncode(argumentValues[i]?.ToString()));
						}
						else
						{
							strParams.Add(param.Name + "=" + HttpUtility.UrlEncode(argumentValues[i].ToJson()));
						}
					}

					return PerformRequest(Url + "/" + method.Name, RequestContentType.UrlEncoded, strParams);
				// Builds one object keyed by parameter name, e.g. {"name":"a b","count":3}; each
				// argument is serialized into its own buffer and copied in raw as produced.
				case RequestContentType.ScaffoldJson:
					{
						var fullParams = new StringBuilder();
						using (var sw = new StringWriter(fullParams))
						{
							using (var jsonWriter = new JsonTextWriter(sw))
							{
								jsonWriter.WriteStartObject();

								var serializer = new JsonSerializer();
								for (int i = 0; i < parameters.Length; i++)
								{
									var param = parameters[i];

									jsonWriter.WritePropertyName(param.Name);

									var argumentJson = new StringBuilder();
									using (var argumentStringWriter = new StringWriter(argumentJson))
									{
										using (var argumentJsonWriter = new JsonTextWriter(argumentStringWriter))
										{
											serializer.Serialize(argumentJsonWriter, argumentValues[i]);
										}
									}

									jsonWriter.WriteRawValue(argumentJson.ToString());
								}

								jsonWriter.WriteEndObject();
							}
						}

						return PerformRequest(Url + "/" + method.Name, RequestContentType.ScaffoldJson, fullParams.ToString());
					}
				default:
					throw new NotImplementedException("Request content type is not implemented");
			}
		}

		internal static string PerformRequest(string requestUri, RequestContentType requestContentType, object parametersObject)
		{
			return PerformRequest(requestUri, requestContentType, parametersObject, null);
		}

		/// <summary>
		/// Posts the body and returns the response text; previousRequestUris holds the Location
		/// values already followed and is null on the first call.
		/// </summary>
		internal static string PerformRequest(string requestUri, RequestContentType requestContentType, object parametersObject, List<string> previousRequestUris)
		{
			var request = (HttpWebRequest)WebRequest.Create(requestUri);
			// Redirects are followed by hand below, so each hop is POSTed again with the same body
			// and counted by the loop and threshold checks.
			request.AllowAutoRedirect = false;
			request.ReadWriteTimeout = Timeout.Infinite;
			// TotalMilliseconds is cast to int, so for example 30 seconds becomes 30000. A value
			// of Timeout.Infinite means the request waits with no time limit.
			if (RequestTimeout != null)
				request.Timeout = (int)RequestTimeout.Value.TotalMilliseconds;
			else
				request.Timeout = Timeout.Infinite;
			request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			request.Method = "POST";

			switch (requestContentType)
			{
				case RequestContentType.UrlEncoded:
					var parameters = (List<string>)parametersObject;
					request.ContentType = "application/x-www-form-urlencoded";
					using (var sw = new StreamWriter(request.GetRequestStream()))
					{
						sw.Write(string.Join("&", parameters.ToArray()));
					}
					break;
				case RequestContentType.ScaffoldJson:
					request.ContentType = "application/scaffold+json";
					using (var sw = new StreamWriter(request.GetRequestStream()))
					{
						sw.Write((string)parametersObject);
					}
					break;
				default:
					throw new NotImplementedException("Request content type is not implemented");
			}

			using (var response = request.GetResponse())
			{
				// A redirect is recognised by the Location header, not by status code.
				if (response.Headers.AllKeys.Contains("Location"))
				{
					var location = response.Headers["Location"];
					// Only earlier Location values are compared, not the first URI, so A to B to A
					// is followed once more and stopped when B comes back.
					if (previousRequestUris != null && previousRequestUris.Contains(location) && TerminateRedirectLoops)
					{
						throw new Exception("Redirect loop detected.");
					}
					// Count is the number of redirects already followed: with the default 25 the
					// 26th Location header throws; zero or less removes the limit.
					if (previousRequestUris != null && previousRequestUris.Count >= RedirectThreshold && RedirectThreshold > 0)
					{
						throw new Exception("Redirect threshold exceeded.");
					}
					if (previousRequestUris == null)
					{
						previousRequestUris = new List<string>();
					}
					previousRequestUris.Add(location);
					// Closed before the next request, so that no hop holds a connection.
					response.Close();
					// The list is shared down the recursion, with the same body and content type
					// resent.
					return PerformRequest(location, requestContentType, parametersObject, previousRequestUris);
				}

				using (var instream = new StreamReader(response.GetResponseStream()))
				{
					return instream.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Tries the cheap reflection walk first, then compiles the argument as a parameterless
		/// lambda to handle calls, arithmetic and other shapes.
		/// </summary>
		internal object EvaluateArgument(Expression argument)
		{
			object val;
			if (!TryEvaluateArgument(argument, out val))
			{
				val = Expression.Lambda(argument, new ParameterExpression[0]).Compile().DynamicInvoke();
			}
			return val;
		}

		/// <summary>
		/// Succeeds for constants and chains of field or property reads ending in a constant or a
		/// static member, which is how captured locals appear; a static member has a null inner
		/// expression, giving GetValue a null target.
		/// </summary>
		internal bool TryEvaluateArgument(Expression argument, out object value)
		{
			if (argument == null)
			{
				value = null;
				return true;
			}

			switch (argument.NodeType)
			{
				case ExpressionType.Constant:
					value = ((ConstantExpression)argument).Value;
					return true;
				case ExpressionType.MemberAccess:
					var member = (MemberExpression)argument;
					object objValue;
					if (TryEvaluateArgument(member.Expression, out objValue))
					{
						switch (member.Member.MemberType)
						{
							case MemberTypes.Field:
								value = ((FieldInfo)member.Member).GetValue(objValue);
								return true;
							case MemberTypes.Property:
								value = ((PropertyInfo)member.Member).GetValue(objValue, null);
								return true;
						}
					}
					// Members whose owner can't be reduced, and all other node types, return
					// false.
					break;
			}

			value = null;
			return false;
		}
	}
}

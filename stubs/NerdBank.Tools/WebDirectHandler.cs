// Stand-in for NerdBank.Tools' WebDirect handler (not served by any registry), written from the URLs
// NAssess builds (StandardFO.InitXsltParams, HtmlRenderingEngine.IncludeClientJavaScript) and the
// [WebDirect] methods they name. Registered at a path ending in ".axd", it serves
// "<path>?Assembly/Namespace.Type/Method&name=value&…" by calling that public static [WebDirect]
// method and writing the Stream it returns with the content type it gives in its out parameter.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;

namespace NerdBank.Tools {
	public class WebDirectHandler : IHttpHandler {
		public bool IsReusable {
			get { return true; }
		}

		public void ProcessRequest(HttpContext context) {
			string contentType;
			using (Stream result = Invoke(context.Request.RawUrl, out contentType)) {
				context.Response.ContentType = contentType;
				result.CopyTo(context.Response.OutputStream);
			}
		}

		/// <summary>Calls the [WebDirect] method that <paramref name="url"/>'s query names, its parameters bound by name
		/// from the rest of the query: repeated keys fill an array, absent ones are null or the type's default.</summary>
		/// <exception cref="HttpException">404 when there is no such method, 403 when it is not [WebDirect],
		/// 400 when an argument does not convert or the method refuses its arguments.</exception>
		public static Stream Invoke(string url, out string contentType) {
			string q = url.Substring(url.IndexOf('?') + 1);
			int amp = q.IndexOf('&');
			string[] target = HttpUtility.UrlDecode(amp < 0 ? q : q.Substring(0, amp)).Split('/');
			NameValueCollection values = HttpUtility.ParseQueryString(amp < 0 ? "" : q.Substring(amp + 1));
			if (target.Length != 3) throw new HttpException(404, "Expected ?Assembly/Namespace.Type/Method");

			Type type;
			try {
				type = Assembly.Load(target[0]).GetType(target[1], true);
			} catch (Exception ex) when (ex is IOException || ex is TypeLoadException || ex is ArgumentException) {
				throw new HttpException(404, "No type " + target[1] + " in " + target[0], ex);
			}
			MethodInfo method = null;
			bool found = false;
			foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
				if (candidate.Name != target[2]) continue;
				found = true;
				if (candidate.IsDefined(typeof(WebDirectAttribute), false)) method = candidate;
			}
			if (!found) throw new HttpException(404, "No method " + target[1] + "." + target[2]);
			if (method == null) throw new HttpException(403, target[1] + "." + target[2] + " is not a WebDirect method");

			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			int contentTypeIndex = -1;
			for (int i = 0; i < parameters.Length; i++) {
				Type parameterType = parameters[i].ParameterType;
				string[] given = values.GetValues(parameters[i].Name);
				if (parameters[i].IsOut) {
					contentTypeIndex = i;
				} else if (given == null) {
					args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null;
				} else if (parameterType.IsArray) {
					Array array = Array.CreateInstance(parameterType.GetElementType(), given.Length);
					for (int j = 0; j < given.Length; j++) array.SetValue(Convert(given[j], parameterType.GetElementType(), parameters[i].Name), j);
					args[i] = array;
				} else {
					args[i] = Convert(given[given.Length - 1], parameterType, parameters[i].Name);
				}
			}

			object result;
			try {
				result = method.Invoke(null, args);
			} catch (TargetInvocationException ex) when (ex.InnerException is ArgumentException) {
				throw new HttpException(400, ex.InnerException.Message, ex.InnerException);
			} catch (TargetInvocationException ex) {
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
			contentType = contentTypeIndex < 0 ? "application/octet-stream" : (string)args[contentTypeIndex];
			return (Stream)result;
		}

		private static object Convert(string value, Type type, string name) {
			try {
				if (type.IsEnum) return Enum.Parse(type, value, true);
				if (type == typeof(bool) && (value == "1" || value == "0")) return value == "1";
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			} catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException) {
				throw new HttpException(400, "Bad value for " + name + ": " + value, ex);
			}
		}
	}
}

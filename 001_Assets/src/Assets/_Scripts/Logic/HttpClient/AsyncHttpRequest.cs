/*
 * Describes HTTP requests without sending them. Fields gathers ordered key/value pairs, some with
 * keys named through the FieldsType enum. serializeFields percent-escapes and joins them, and
 * makeRequest puts that string in the URL query for GET or in the body for POST and stores the
 * callback. AsyncHttpRequest itself only holds method, url, body, extra, a callback and slots for
 * a result status code and body.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal class RequestExtra {
	public int retries { get; set; }
	public object userData { get; set; }
}

/// <summary>
/// Keeps an ordered list of key/value pairs rather than a dictionary. Insertion order is kept, and
/// the same key may be added more than once; every copy appears in the serialized string.
/// </summary>
public class Fields: IEnumerable<KeyValuePair<string, string>> {
	/// <summary>
	/// Maps each FieldsType to its wire key. All six enum members have an entry, so Add(FieldsType,
	/// ...) always finds one.
	/// </summary>
	private Dictionary<FieldsType, string> fieldsName = new Dictionary<FieldsType, string>() {
		{ FieldsType.Signature, "sig" },
		{ FieldsType.Receipt, "receipt_data" },
		{ FieldsType.Transaction, "transaction" },
		{ FieldsType.Purchase, "purchase" },
		{ FieldsType.AndroidSignature, "purchase_sig" },
		{ FieldsType.Auth, "AUTH" }
	};
					
	private List<KeyValuePair<string,string>> fields_ = new List<KeyValuePair<string, string>>();

	public Fields() {
	}

	public Fields(IEnumerable<KeyValuePair<string,string>> fields) {
		fields_ = new List<KeyValuePair<string,string>>(fields);
	}

	public void Add(string key, string value) {
		fields_.Add (new KeyValuePair<string, string> (key, value));
	}

	public void Add(FieldsType key, string value) {
		fields_.Add (new KeyValuePair<string, string> (fieldsName[key], value));
	}

	public KeyValuePair<string, string>[] ToArray() {
		KeyValuePair<string, string>[] dict = new KeyValuePair<string, string>[fields_.Count];
		for (int i = 0; i < fields_.Count; ++i){
			dict[i] = fields_[i];
		}
		return dict;
	}

	public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
		return fields_.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return fields_.GetEnumerator();
	}

	public enum FieldsType {
		Signature,
		Receipt,
		Transaction,
		Purchase,
		AndroidSignature,
		Auth
	}
}

public class AsyncHttpRequest {

	const int URIStringLimit = 32765;

	public AsyncHttpRequest(Method method, string url) {
		this.method = method;
		this.url = url;
	}

	public Method 	method { get; set; }
	public string 	url { get; set; }
	public string 	body { get; set; }
	public object   extra { get; set; }

	public int 		resultStatusCode { get; set; }
	public string 	resultBody { get; set; }
	public Action<AsyncHttpRequest, int, string> callback { get; set; }

	/// <summary>
	/// Escapes each key and value, links them with '=' and joins the pairs with separator; a null
	/// key or value becomes empty. For example, ("a", "x y") and ("b", null) give "a=x%20y&amp;b=".
	/// </summary>
	public static string serializeFields(Fields fields, string separator = "&") {
		KeyValuePair<string, string>[] tuples = fields.ToArray ();
		string[] aStrings = new string[tuples.Length];
		int currentIndex = 0;
		foreach (KeyValuePair<string, string> pair in tuples) {
			aStrings [currentIndex++] = 
				getURIString (pair.Key ?? string.Empty) + "=" + 
				getURIString (pair.Value ?? string.Empty);
		}
		return string.Join (separator, aStrings);
	}

	/// <summary>
	/// Only builds the request. For GET, a non-empty query is appended after '?'. For POST, the
	/// same query becomes the body, which is an empty string when fields is null.
	/// </summary>
	public static AsyncHttpRequest makeRequest(string url, Fields fields = null, bool isGetMethod = true, Action<AsyncHttpRequest, int, string> callback = null) {
		string query = (fields == null) ? string.Empty: serializeFields(fields);
		Method method = isGetMethod ? Method.GET : Method.POST;
		if (isGetMethod && !string.IsNullOrEmpty(query)) {
			url += "?" + query;
		}
		AsyncHttpRequest request = new AsyncHttpRequest (method, url);
		if (!isGetMethod) {
			request.body = query;
		}
		request.callback = callback;

		return request;
	}

	/// <summary>
	/// Values longer than URIStringLimit are escaped in slices of that length and then
	/// concatenated. A 70000-char value gives count 2 and slices of 32765, 32765 and 4470 chars; a
	/// length that is an exact multiple ends with an empty slice that adds nothing.
	/// </summary>
	private static string getURIString(string value) {
		string result = string.Empty;
		if (value.Length <= URIStringLimit) {
			result = Uri.EscapeDataString (value);
		} else {
			StringBuilder aStringBuilder = new StringBuilder ();
			int count = value.Length / URIStringLimit;
			for (int i = 0; i <= count; ++i) {
				if (i < count) {
					aStringBuilder.Append (Uri.EscapeDataString (value.Substring (URIStringLimit * i, URIStringLimit)));
				} else {
					aStringBuilder.Append (Uri.EscapeDataString (value.Substring (URIStringLimit * i)));
				}
			}
			result = aStringBuilder.ToString ();
		}
		return result;
	}

	public enum Method {
		GET, POST
	}
}

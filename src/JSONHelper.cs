/*
 * Converts between JSON text and the JsonObject and JsonArray types, and reads typed values out of
 * a JsonObject. Reading is a recursive-descent parser over the string, with one position index
 * passed by ref. ReadValue looks at the first character and hands off to the object, array,
 * string, word or number reader; these return JsonObject, JsonArray, string, bool, null, long or
 * double. Writing walks a value with type tests and appends to one StringBuilder. Get passes
 * whatever the parser produced through Convert, so a number read as long can be asked for as int,
 * float or an enum.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// Reading and writing of JsonObject and JsonArray: typed access with defaults (null-safe, so a
/// missing object reads as all defaults), and the text form.
/// </summary>
public static class JSONHelper
{
    /// <summary>
    /// The value under _key converted to T (see Extensions.Cast), or _default when the object is
    /// null, the key is missing or the value does not convert.
    /// </summary>
    public static T Get<T>(this JsonObject _json, string _key, T _default = default(T))
    {
        object value;
        // A null key is treated like a missing one and never reaches TryGetValue.
        if (_json == null || _key == null || !_json.TryGetValue(_key, out value))
            return _default;
        return Convert(value, _default);
    }

    /// <summary>
    /// A value of any kind (as read from JSON or text) as T: numbers between number types, strings
    /// parsed (invariant culture), numbers or names to enums. Null, or a value that does not
    /// convert, gives _default. Extensions.Cast is this.
    /// </summary>
    internal static T Convert<T>(object _value, T _default)
    {
        // An exact type match returns at once; Get<int> on a value parsed as long does not match
        // here and goes on to the conversion below.
        if (_value is T)
            return (T) _value;
        if (_value == null)
            return _default;
        // For a nullable T such as int?, the conversion targets int, and the boxed result then
        // unboxes into the nullable.
        Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try
        {
            if (type.IsEnum)
            {
                var text = _value as string;
                // Text is matched to a member name ignoring case; anything else is taken as a
                // number. Enum.ToObject accepts any number, so 2 gives the value 2 even if no
                // member is declared with it.
                return (T) (text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, System.Convert.ToInt64(_value, CultureInfo.InvariantCulture)));
            }
            // ChangeType rounds when narrowing a real to an integer type, so 2.7 asked for as int
            // gives 3. It parses strings with the invariant culture, so "1.5" reads as 1.5 on any
            // device.
            if (_value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return (T) System.Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
        }
        catch (InvalidCastException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
        // Reached after a failed conversion, or when the target type is neither an enum nor
        // IConvertible.
        return _default;
    }

    /// <summary>
    /// Overwrites _value only when the key is present and converts; otherwise it keeps its value.
    /// </summary>
    public static void Get<T>(JsonObject _json, string _key, ref T _value)
    {
        // Passing the current value as the default is what leaves it unchanged when the key is
        // missing or does not convert.
        _value = Get(_json, _key, _value);
    }

    /// <summary>
    /// Like Get, but never null: a missing value is created empty (and stored, when there is an
    /// object to store it in).
    /// </summary>
    public static T GetForced<T>(JsonObject _json, string _key) where T : new()
    {
        // For a value type the result is never null, so nothing is created or stored. For a
        // reference type, a stored value that does not convert to T is replaced by the new empty
        // T.
        T value = Get(_json, _key, default(T));
        if (value != null)
            return value;
        value = new T();
        if (_json != null)
            _json[_key] = value;
        return value;
    }

    #region Writing

    /// <summary>
    /// Writes compact JSON, with no spaces or line breaks.
    /// </summary>
    public static string ToJson(object _value)
    {
        var builder = new StringBuilder();
        Write(builder, _value);
        return builder.ToString();
    }

    private static void Write(StringBuilder _builder, object _value)
    {
        if (_value == null)
        {
            _builder.Append("null");
            return;
        }
        // Case order matters. String comes before IEnumerable, since a string is enumerable and
        // would otherwise become an array of one-character strings. ISerializable comes before the
        // collection cases, so such a type is always written through Serialize.
        switch (_value)
        {
            case string s:
                WriteString(_builder, s);
                return;
            case char c:
                WriteString(_builder, c.ToString());
                return;
            case bool b:
                _builder.Append(b ? "true" : "false");
                return;
            case Enum e:
                // Enums are written as their number; Cast turns the number back into the enum.
                _builder.Append(System.Convert.ToString(System.Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType())), CultureInfo.InvariantCulture));
                return;
            case float f:
                // The "R" format gives text that parses back to the same value, so 0.1f writes as
                // 0.1.
                WriteReal(_builder, f, f.ToString("R", CultureInfo.InvariantCulture));
                return;
            case double d:
                WriteReal(_builder, d, d.ToString("R", CultureInfo.InvariantCulture));
                return;
            // Integers go out as plain digits. They read back as long, or as double when beyond
            // the long range, and Convert brings them to the type asked for.
            case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _: case decimal _:
                _builder.Append(System.Convert.ToString(_value, CultureInfo.InvariantCulture));
                return;
            // A null from Serialize is written as null by the first check of the recursive call.
            case ISerializable<JsonObject> serializable:
                Write(_builder, serializable.Serialize());
                return;
            case IDictionary dictionary:
                _builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                        _builder.Append(',');
                    first = false;
                    // Keys of any type are written as their invariant text, so the key 1 becomes
                    // "1".
                    WriteString(_builder, System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    _builder.Append(':');
                    Write(_builder, entry.Value);
                }
                _builder.Append('}');
                return;
            case IEnumerable list:
                _builder.Append('[');
                bool firstItem = true;
                foreach (object item in list)
                {
                    if (!firstItem)
                        _builder.Append(',');
                    firstItem = false;
                    Write(_builder, item);
                }
                _builder.Append(']');
                return;
            default:
                // Any other object is written as its ToString text in quotes, so it reads back
                // only as a string.
                WriteString(_builder, System.Convert.ToString(_value, CultureInfo.InvariantCulture));
                return;
        }
    }

    private static void WriteReal(StringBuilder _builder, double _value, string _text)
    {
        // JSON has no NaN or infinity; such a value is written as null and reads back as the
        // default.
        _builder.Append(double.IsNaN(_value) || double.IsInfinity(_value) ? "null" : _text);
    }

    private static void WriteString(StringBuilder _builder, string _value)
    {
        _builder.Append('"');
        foreach (char c in _value)
        {
            switch (c)
            {
                case '"': _builder.Append("\\\""); break;
                case '\\': _builder.Append("\\\\"); break;
                case '\n': _builder.Append("\\n"); break;
                case '\r': _builder.Append("\\r"); break;
                case '\t': _builder.Append("\\t"); break;
                case '\b': _builder.Append("\\b"); break;
                case '\f': _builder.Append("\\f"); break;
                default:
                    if (c < ' ')
                        _builder.Append("\\u").Append(((int) c).ToString("x4"));
                    else
                        _builder.Append(c);
                    break;
            }
        }
        _builder.Append('"');
    }

    #endregion

    #region Reading

    /// <summary>
    /// Parses one JSON value; _expected (JsonObject or JsonArray) is what the whole text must be.
    /// </summary>
    public static object Parse(string _json, Type _expected)
    {
        if (_json == null)
            throw new FormatException("JSON text is null");
        int position = 0;
        object result = ReadValue(_json, ref position);
        SkipSpace(_json, ref position);
        if (position != _json.Length)
            throw Error(_json, position, "end of text");
        // A null _expected accepts any value; when a type is expected, a top-level null always
        // fails.
        if (_expected != null && (result == null || !_expected.IsInstanceOfType(result)))
            throw new FormatException("JSON text is not a " + (_expected == typeof(JsonArray) ? "array" : "object"));
        return result;
    }

    private static FormatException Error(string _json, int _position, string _expected)
    {
        // The text is cut to 200 characters so a long document does not flood the message.
        return new FormatException("JSON: " + _expected + " expected at " + _position + " in: " + (_json.Length > 200 ? _json.Substring(0, 200) + "..." : _json));
    }

    private static void SkipSpace(string _json, ref int _position)
    {
        while (_position < _json.Length && char.IsWhiteSpace(_json[_position]))
            _position++;
    }

    private static object ReadValue(string _json, ref int _position)
    {
        SkipSpace(_json, ref _position);
        // Empty text, or text of only spaces, fails here with value expected.
        if (_position >= _json.Length)
            throw Error(_json, _position, "value");
        char c = _json[_position];
        switch (c)
        {
            case '{': return ReadObject(_json, ref _position);
            case '[': return ReadArray(_json, ref _position);
            case '"': return ReadString(_json, ref _position);
            case 't': return ReadWord(_json, ref _position, "true", true);
            case 'f': return ReadWord(_json, ref _position, "false", false);
            // Only the first letter picks the word; ReadWord then demands the whole word, so "nul"
            // fails with null expected.
            case 'n': return ReadWord(_json, ref _position, "null", null);
            default:
                if (c == '-' || (c >= '0' && c <= '9'))
                    return ReadNumber(_json, ref _position);
                throw Error(_json, _position, "value");
        }
    }

    private static object ReadWord(string _json, ref int _position, string _word, object _value)
    {
        if (string.CompareOrdinal(_json, _position, _word, 0, _word.Length) != 0)
            throw Error(_json, _position, _word);
        _position += _word.Length;
        return _value;
    }

    private static JsonObject ReadObject(string _json, ref int _position)
    {
        var result = new JsonObject();
        // Steps past the opening brace that ReadValue has already seen.
        _position++;
        SkipSpace(_json, ref _position);
        if (_position < _json.Length && _json[_position] == '}')
        {
            _position++;
            return result;
        }
        while (true)
        {
            // Keys must be quoted strings, and a comma always requires another key, so a trailing
            // comma as in {"a":1,} fails with key expected.
            SkipSpace(_json, ref _position);
            if (_position >= _json.Length || _json[_position] != '"')
                throw Error(_json, _position, "key");
            string key = ReadString(_json, ref _position);
            SkipSpace(_json, ref _position);
            if (_position >= _json.Length || _json[_position] != ':')
                throw Error(_json, _position, "':'");
            _position++;
            // A repeated key keeps the last value.
            result[key] = ReadValue(_json, ref _position);
            SkipSpace(_json, ref _position);
            if (_position < _json.Length && _json[_position] == ',')
            {
                _position++;
                continue;
            }
            if (_position < _json.Length && _json[_position] == '}')
            {
                _position++;
                return result;
            }
            throw Error(_json, _position, "',' or '}'");
        }
    }

    private static JsonArray ReadArray(string _json, ref int _position)
    {
        var result = new JsonArray();
        _position++;
        SkipSpace(_json, ref _position);
        if (_position < _json.Length && _json[_position] == ']')
        {
            _position++;
            return result;
        }
        while (true)
        {
            // A trailing comma as in [1,] fails inside ReadValue, which finds ']' where a value
            // must be.
            result.Add(ReadValue(_json, ref _position));
            SkipSpace(_json, ref _position);
            if (_position < _json.Length && _json[_position] == ',')
            {
                _position++;
                continue;
            }
            if (_position < _json.Length && _json[_position] == ']')
            {
                _position++;
                return result;
            }
            throw Error(_json, _position, "',' or ']'");
        }
    }

    private static string ReadString(string _json, ref int _position)
    {
        var builder = new StringBuilder();
        // _position starts on the opening quote, which is skipped; on return it is just past the
        // closing quote.
        _position++;
        while (_position < _json.Length)
        {
            char c = _json[_position++];
            if (c == '"')
                return builder.ToString();
            if (c != '\\')
            {
                builder.Append(c);
                continue;
            }
            // A backslash as the last character leaves the loop and reports the missing closing
            // quote.
            if (_position >= _json.Length)
                break;
            char escaped = _json[_position++];
            switch (escaped)
            {
                case 'n': builder.Append('\n'); break;
                case 'r': builder.Append('\r'); break;
                case 't': builder.Append('\t'); break;
                case 'b': builder.Append('\b'); break;
                case 'f': builder.Append('\f'); break;
                case 'u':
                    if (_position + 4 > _json.Length)
                        throw Error(_json, _position, "four hex digits");
                    builder.Append((char) int.Parse(_json.Substring(_position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    _position += 4;
                    break;
                // Any other escaped character stands for itself, which covers \", \\ and \/.
                default: builder.Append(escaped); break;
            }
        }
        throw Error(_json, _position, "closing '\"'");
    }

    private static object ReadNumber(string _json, ref int _position)
    {
        int start = _position;
        bool real = false;
        // Collects every digit, sign, dot and e, so the parses below see the whole token; a
        // malformed run such as 1-2 is then rejected by both.
        while (_position < _json.Length)
        {
            char c = _json[_position];
            if (c == '.' || c == 'e' || c == 'E')
                real = true;
            else if (!(c == '-' || c == '+' || (c >= '0' && c <= '9')))
                break;
            _position++;
        }
        string text = _json.Substring(start, _position - start);
        long whole;
        // Text with no dot or exponent becomes a long: 12 gives 12L and 1.5 gives a double.
        // 99999999999999999999 overflows long and falls back to double.
        if (!real && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
            return whole;
        double number;
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            return number;
        throw Error(_json, start, "number");
    }

    #endregion
}

/*
 * Packs values into protobuf bytes with protobuf-net and reads them back, mainly for a message
 * format in which a list of byte arrays is itself serialized as one protobuf payload. On the
 * sending side ListToByteArrayList turns each value into one element, and ListToByteArray
 * serializes that list as the outer envelope. On the receiving side the byte[] validators parse
 * the envelope with TryDeserializeProtobuf and can check that the first byte of element 0 equals a
 * command code, then parse each later element into its typed out parameter. The List<byte[]>
 * overloads do the same on an envelope that is already parsed, so the code can be read once with
 * GetFirstArg and the matching overload chosen. No static state is kept between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace RensaRel.Serialization {
    /// <summary>
    /// Most members are extension methods on byte[], object, string or List&lt;byte[]&gt;, so calls
    /// read as data.ValidateArgs(...) or value.SerializeProtobuf().
    /// </summary>
    public static class ProtobufSerializer {
        /// <summary>
        /// Reads data as one protobuf message of a type known only at run time. Exceptions from
        /// protobuf-net are not caught and reach the caller. A null array throws
        /// ArgumentNullException from the MemoryStream constructor before any parsing.
        /// </summary>
        public static object DeserializeProtobuf(this byte[] data, Type type)
        {
            object value = null;
            // The using block disposes the stream whether Deserialize returns or throws.
            using (MemoryStream memory = new MemoryStream(data)) {
                value = ProtoBuf.Serializer.NonGeneric.Deserialize(type, memory);
                memory.Close();
            }
            return value;
        }
        /// <summary>
        /// Typed counterpart of the method above. A failed parse is not swallowed: the finally
        /// block closes the stream and the exception from protobuf-net then reaches the caller.
        /// DeserializeProtobufBase64 builds on this, so bad input there also throws.
        /// </summary>
        public static T DeserializeProtobuf<T>(this byte[] data)
        {
            T value = default(T);
            using (MemoryStream memory = new MemoryStream(data)) {
                try {
                    value = ProtoBuf.Serializer.Deserialize<T>(memory);
                }
                catch (Exception) {
                    value = default(T);
                    // throw; with no operand rethrows the same exception object and keeps its
                    // original stack trace, so the caller sees protobuf-net's own error.
                    throw;
                }
                finally {
                    memory.Close();
                }

            }
            return value;
        }
        /// <summary>
        /// Non-throwing parse that the validators below use for both the envelope and each element.
        /// On success result holds the parsed value and the method returns true. On any exception
        /// during parsing it returns false, and result keeps default(T) because the assignment
        /// inside the try never completes. The array must not be null: the MemoryStream is built
        /// outside the try, so null gives ArgumentNullException instead of false. This is why the
        /// byte[] validators test args != null first.
        /// </summary>
        public static bool TryDeserializeProtobuf<T>(this byte[] data, out T result )
        {
            bool success = true;
            // Set before the stream is built so the out parameter holds a value on every path that
            // returns, including the one through the catch.
            result = default(T);
            using (MemoryStream memory = new MemoryStream(data))
            {
                try
                {
                    result = ProtoBuf.Serializer.Deserialize<T>(memory);
                }
                catch
                {
                    // The bare catch turns any exception thrown while parsing into false and drops
                    // the exception itself, so the caller cannot tell one cause of failure from
                    // another.
                    success = false;
                }
                memory.Close();
            }
            return success;
        }

        /// <summary>
        /// To SerializeProtobuf in byte[]. protobuf-net lib
        /// </summary>
        /// <param name="data">Input data like string,  byte[], object, dictionary, Generic collection, Array, Base object...</param>
        /// <returns>byte[]</returns>
        public static byte[] SerializeProtobuf(this object data)
        {
            byte[] res;
            using (MemoryStream memory = new MemoryStream()) {
                // Serializes by the runtime type of data, because the parameter is typed as
                // object.
                Serializer.NonGeneric.Serialize(memory, data);
                // ToArray copies every byte written, whatever the stream position, so no rewind is
                // needed before taking the result.
                res = memory.ToArray();
                memory.Close();
            }
            return res;
        }
        /// <summary>
        /// Text form of SerializeProtobuf for channels that carry strings, reversed by
        /// DeserializeProtobufBase64&lt;T&gt;. For n protobuf bytes the text has 4 * ceil(n / 3)
        /// characters, so 5 bytes give 8 characters.
        /// </summary>
        public static string SerializeProtobufBase64(this object data)
        {
            return Convert.ToBase64String(data.SerializeProtobuf());
        }
        /// <summary>
        /// Throws rather than returning a default. Convert.FromBase64String throws FormatException
        /// on malformed text and ArgumentNullException on null, and parse errors propagate from
        /// DeserializeProtobuf&lt;T&gt;.
        /// </summary>
        public static T DeserializeProtobufBase64<T>(this string base64)
        {
            return Convert.FromBase64String(base64).DeserializeProtobuf<T>();
        }
        /// <summary>
        /// Parses ba as the envelope written by ListToByteArray and returns its elements. It
        /// returns null when the parse fails, so null means unreadable input, not an empty message.
        /// A null ba throws from TryDeserializeProtobuf instead of returning null.
        /// </summary>
        public static List<byte[]> GetList(this byte[] ba) {
            if (ba.TryDeserializeProtobuf<List<byte[]>>(out var list)) {
                return list;
            }
            return null;
        }
        /// <summary>
        /// Convert all element data to bytes[] then serialize protobuf bytes[] with lenght prefix data of each element
        /// </summary>
        /// <param name="objs">Input data like string,  byte[], object, dictionary, Generic collection, Array, Base object...</param>
        /// <returns>byte[]</returns>
        public static byte[] ListToByteArray(params object[] objs)
        {
            // Two layers of protobuf: each value is first packed into its own byte array, then the
            // List<byte[]> of those arrays is serialized as a whole. The byte[] ValidateArgs
            // overloads undo this in the same two steps. For example, ListToByteArray(0xB1, "ab")
            // gives the serialized form of the list [{0xB1}, protobuf("ab")].
            return ListToByteArrayList(objs).SerializeProtobuf();
        }
        /// <summary>
        /// Returns the per-value arrays without the outer layer. The list has the same shape as the
        /// one the List&lt;byte[]&gt; ValidateArgs overloads read, so it can be passed to them
        /// without a serialize and parse round trip.
        /// </summary>
        public static List<byte[]> ListToByteArrayList(params object[] objs)
        {
            // Select supplies the argument index i, which confines the raw-byte rule to position
            // 0. The result has one element per argument, in order, so the value at argument k
            // lands at list index k.
            return objs.Select((x, i) =>
            {
                // Each value is packed in the first matching rule. A byte[] goes in unchanged. As
                // the first element (the command code), a byte or an int from 0 to 255 becomes a
                // one-byte array holding that raw value. Anything else, including every later int
                // or byte, goes through SerializeProtobuf, so ValidateArgs<T> reads it back. For
                // example, ListToByteArrayList(0xB1, 7, 300, "ab") gives four elements: {0xB1} and
                // the protobuf bytes of 7, 300 and "ab". This is why a plain int command code such
                // as 0xB1 lands as one raw byte and can be compared with list[0][0] on the
                // receiving side. A null entry in objs matches no type test and reaches
                // SerializeProtobuf.
                return x is byte[] ? x as byte[] : i == 0 && x is byte ? new byte[] { (byte)x } : i == 0 && x is int && (int)x <= byte.MaxValue && (int)x >= 0 ? new byte[] { (byte)(int)x } : x.SerializeProtobuf();
            }).ToList();
        }
        public static bool ValidateArgs(this byte[] args, byte bTargetValue) {
            // This passes when the message has at least one element and its first byte equals
            // bTargetValue. Any further elements are allowed and ignored. An empty first element
            // gives false.
            return args != null && args.TryDeserializeProtobuf<List<byte[]>>(out var list) && list.Count >= 1 && list[0].Length > 0 && list[0][0] == bTargetValue;
        }
        /// <summary>
        /// Reports the first byte even when it differs from bTargetValue, so the caller still
        /// learns which code arrived. Unlike the overload above, it returns true only for a message
        /// with exactly one element.
        /// </summary>
        public static bool ValidateArgs(this byte[] args, byte bTargetValue, out byte? firstByte)
        {
            firstByte = null;
            // A null message, one that does not parse, an empty list or an empty first element
            // gives false and leaves firstByte null.
            if (args == null || !args.TryDeserializeProtobuf<List<byte[]>>(out var list) || list.Count == 0 || list[0].Length == 0)
                return false;
            firstByte = list[0][0];
            // Example with bTargetValue 0xB1: the message [{0xB1}] gives true and firstByte 0xB1.
            // [{0xB1}, protobuf(7)] gives false but still sets firstByte to 0xB1. [{0xB2}] gives
            // false with firstByte 0xB2.
            return list.Count == 1 && firstByte == bTargetValue; 
        }
        public static bool ValidateFirstArg(this byte[] args, byte bTargetValue, out List<byte[]> list) {
            // Callers get this empty list only when the null or length check stops the chain
            // before parsing. Once TryDeserializeProtobuf runs it overwrites list: with null if
            // the parse fails, or with the parsed list even when the count or first-byte tests
            // then give false.
            list = new List<byte[]>();
            // The conditions are checked in order and stop at the first false one. Null or
            // zero-length input never reaches protobuf-net. list[0][0] is read only after a parse
            // succeeds into a list whose first element holds a byte; otherwise the result is false.
            return args != null && args.Length > 0 && args.TryDeserializeProtobuf<List<byte[]>>(out list) && list.Count > 0 && list[0].Length > 0 && list[0][0] == bTargetValue;
        }
        /// <summary>
        /// The (byte?) cast gives both branches of the conditional the type byte?, so the null
        /// branch and the byte value can share one expression.
        /// </summary>
        public static byte? GetFirstArg(this byte[] args)
        {
            // Gives null for null input, empty input, bytes that do not parse or no first byte.
            // Otherwise it gives the first byte of the first element, with no comparison to any
            // expected value.
            return args == null || args.Length == 0 || !args.TryDeserializeProtobuf(out List<byte[]> list) || list.Count == 0 || list[0].Length == 0 ? null : (byte?)list[0][0];
        }
        /// <summary>
        /// Parses the envelope without looking at its contents. It returns true with the parsed
        /// list, which may be empty, whenever args is non-empty and protobuf-net accepts it. It
        /// checks neither the element count nor any command code.
        /// </summary>
        public static bool ValidateArgList(this byte[] args, out List<byte[]> list)
        {
            // As in ValidateFirstArg, the caller keeps this empty list only for null or
            // zero-length input. A failed parse replaces it with null through the out argument.
            list = new List<byte[]>();
            return args != null && args.Length > 0 && args.TryDeserializeProtobuf<List<byte[]>>(out list);
        }
        /// <summary>
        /// Validate byte[] arg input with control byte at index = 0
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="args"></param>
        /// <param name="bTargetValue">Control byte value at index = 0. Example 0xB1, 0xFF ...</param>
        /// <param name="item1"></param>
        /// <returns></returns>
        public static bool ValidateArgs<T1>(this byte[] args, byte bTargetValue, out T1 item1) {
            // Needed because && can stop before the TryDeserializeProtobuf call that would assign
            // item1, and C# requires an out parameter to be set on every return.
            item1 = default;

            // Element 0 is the control byte and typed items start at element 1. If an element is
            // missing, its item keeps its default and the result is still true. So an older sender
            // that sends fewer values still passes, and the caller cannot tell a missing value
            // from a sent default. Each present element must be a protobuf value of the matching
            // type, as ListToByteArrayList packs every element after the command code.
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) && (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1));
        }
        /// <summary>
        /// Same rule extended to two items: list element k goes to item k. The chain runs left to
        /// right and stops at the first element that fails, so on false the earlier items may
        /// already hold parsed values while later ones stay default. Example: [{0xB1}, protobuf(5)]
        /// read as &lt;int, string&gt; gives true, item1 5, and item2 null because index 2 is
        /// absent.
        /// </summary>
        public static bool ValidateArgs<T1, T2>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2)
        {
            item1 = default;
            item2 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2));
        }
        /// <summary>
        /// Elements past the last type parameter are never read, so a message carrying more values
        /// than this overload expects still passes. Example: a five-element list read with &lt;T1,
        /// T2, T3&gt; checks only indices 1 to 3 and ignores index 4.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3));
        }
        /// <summary>
        /// Each element is parsed as a standalone protobuf message of its own type. Success depends
        /// only on protobuf-net accepting the bytes as that type, not on the sender having used the
        /// same type.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4));
        }
        /// <summary>
        /// Example with a three-element message [{0x10}, a, b]: list.Count is 3, so the clauses for
        /// indices 3, 4 and 5 pass through list.Count &lt; 4, &lt; 5 and &lt; 6 without parsing,
        /// and item3 to item5 stay default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5));
        }
        /// <summary>
        /// In each clause the guard list.Count &lt; k + 1 for item k keeps the index list[k] in
        /// range. Without it a short message would throw ArgumentOutOfRangeException from the List
        /// indexer instead of leaving the remaining items at default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6));
        }
        /// <summary>
        /// The envelope is parsed once, inside ValidateFirstArg. The list it yields is then indexed
        /// here, and each item costs one more MemoryStream and protobuf-net call, in order from
        /// index 1.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7));
        }
        /// <summary>
        /// Every width follows one pattern: default all out values first, then one clause per item,
        /// where the list index equals the item number and the count guard is one higher.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8));
        }
        /// <summary>
        /// A false result does not say which part failed: a wrong command byte, an unreadable
        /// envelope and an item that does not parse all give the same false. GetFirstArg can read
        /// the arriving code separately.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8)) &&
                          (list.Count < 10 || list[9].TryDeserializeProtobuf<T9>(out item9));
        }
        /// <summary>
        /// Widest control-byte form: list indices 1 to 10 map to item1 to item10, and a message
        /// with more than eleven elements passes with the extra ones unread.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out T10 item10)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            item10 = default;
            return args.ValidateFirstArg(bTargetValue, out List<byte[]> list) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8)) &&
                          (list.Count < 10 || list[9].TryDeserializeProtobuf<T9>(out item9)) &&
                          (list.Count < 11 || list[10].TryDeserializeProtobuf<T10>(out item10));
        }
        /// <summary>
        /// Also reports the command byte. ValidateFirstArg already fails on a different first byte,
        /// so firstByte stays null when the code does not match or the envelope cannot be read, and
        /// equals bTargetValue whenever it is set. The non-generic overload with firstByte differs:
        /// it reports a mismatching code.
        /// </summary>
        public static bool ValidateArgs<T1>(this byte[] args, byte bTargetValue, out T1 item1, out byte? firstByte)
        {
            item1 = default;
            firstByte = null;
            // A false ValidateFirstArg can leave list null, so returning here, before any
            // indexing, keeps list[0] from throwing.
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            // list[0][0] is in range because a true ValidateFirstArg guarantees at least one
            // element with a length above zero.
            firstByte = list[0][0];
            return ((list[0][0] == bTargetValue) &&
                    (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)));
        }
        /// <summary>
        /// Same as the plain two-item overload plus firstByte. firstByte is set before any item is
        /// parsed, so it holds bTargetValue both on true and on a false caused by an item that does
        /// not parse.
        /// </summary>
        public static bool ValidateArgs<T1, T2>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
               (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
               (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Example: [{0xC3}, protobuf(1), protobuf(2)] read with bTargetValue 0xC3 as &lt;int, int,
        /// string&gt; gives true, item1 1, item2 2, item3 null because index 3 is absent, and
        /// firstByte 0xC3.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// If the code matches but the element at index 3 fails as T3, the result is false with
        /// firstByte, item1 and item2 already set and item3 and item4 at default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// All out values are assigned at the top, so the early return after a failed
        /// ValidateFirstArg leaves every item at default and firstByte null.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Six-item form: list element k goes to item k for k from 1 to 6, and each clause runs
        /// only when every earlier one succeeded.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                 (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A list.Count of 8 or more means every item is parsed. Fewer elements leave the tail at
        /// default: list.Count 4 reads only item1 to item3.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                 (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                 (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A true result means the first byte matched and every present element from index 1 to 8
        /// parsed as its type.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                 (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                 (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                 (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8)))
            {
                return true;
            }
            return false;
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            firstByte = null;
            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                 (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                 (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                 (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8)) &&
                 (list.Count < 10 || list[9].TryDeserializeProtobuf<T9>(out item9)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Widest firstByte form: list indices 1 to 10 map to item1 to item10, and list indices
        /// above 10 are not read.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this byte[] args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out T10 item10, out byte? firstByte)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            item10 = default;
            firstByte = null;

            if (!args.ValidateFirstArg(bTargetValue, out List<byte[]> list))
                return false;
            firstByte = list[0][0];
            if (list[0][0] == bTargetValue &&
                 (list.Count < 2 || list[1].TryDeserializeProtobuf<T1>(out item1)) &&
                 (list.Count < 3 || list[2].TryDeserializeProtobuf<T2>(out item2)) &&
                 (list.Count < 4 || list[3].TryDeserializeProtobuf<T3>(out item3)) &&
                 (list.Count < 5 || list[4].TryDeserializeProtobuf<T4>(out item4)) &&
                 (list.Count < 6 || list[5].TryDeserializeProtobuf<T5>(out item5)) &&
                 (list.Count < 7 || list[6].TryDeserializeProtobuf<T6>(out item6)) &&
                 (list.Count < 8 || list[7].TryDeserializeProtobuf<T7>(out item7)) &&
                 (list.Count < 9 || list[8].TryDeserializeProtobuf<T8>(out item8)) &&
                 (list.Count < 10 || list[9].TryDeserializeProtobuf<T9>(out item9)) &&
                 (list.Count < 11 || list[10].TryDeserializeProtobuf<T10>(out item10)))
            {
                return true;
            }
            return false;
        }
        // without ControlByte Validation
        public static bool ValidateArgs<T1>(this byte[] args, out T1 item1)
        {
            // For envelopes with no command code, element 0 is item1. ValidateArgList accepts a
            // parsed empty list, so an empty envelope gives true with item1 at default. When
            // ListToByteArrayList is the sender, the first value must not be a byte or an int from
            // 0 to 255, because those become a raw one-byte element, not the protobuf bytes of the
            // value.
            item1 = default;
            return args.ValidateArgList(out List<byte[]> list) && (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1));
        }
        /// <summary>
        /// Reads two items from indices 0 and 1. A one-element list gives true with item2 at
        /// default, and a list with three or more elements has the rest ignored.
        /// </summary>
        public static bool ValidateArgs<T1, T2>(this byte[] args, out T1 item1, out T2 item2)
        {
            item1 = default;
            item2 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2));
        }
        /// <summary>
        /// Item k sits at list index k - 1 here, one lower than in the control-byte overloads, so
        /// the guard for item k is list.Count &lt; k.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3>(this byte[] args, out T1 item1, out T2 item2, out T3 item3)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3));
        }
        /// <summary>
        /// False means the envelope was null, empty or unreadable, or an item failed as its type.
        /// Items before the failing one keep their parsed values.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4));
        }
        /// <summary>
        /// Example: a two-element list read as &lt;T1..T5&gt; parses indices 0 and 1 and skips 2 to
        /// 4 through their count guards, so item3 to item5 stay default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T6>(out item6));
        }
        /// <summary>
        /// Null or zero-length args stops in ValidateArgList before any parsing, so all seven items
        /// stay default and the result is false.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T7>(out item7));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T8>(out item8));
        }
        /// <summary>
        /// Any type that protobuf-net can read from a standalone message can serve as an item type.
        /// Each element is parsed on its own stream.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T8>(out item8)) &&
                          (list.Count < 9 || list[8].TryDeserializeProtobuf<T9>(out item9));
        }
        /// <summary>
        /// Ten items from indices 0 to 9. An eleventh element, if present, is not read.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this byte[] args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out T10 item10)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            item10 = default;
            return args.ValidateArgList(out List<byte[]> list) &&
                          (list.Count < 1 || list[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (list.Count < 2 || list[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (list.Count < 3 || list[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (list.Count < 4 || list[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (list.Count < 5 || list[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (list.Count < 6 || list[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (list.Count < 7 || list[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (list.Count < 8 || list[7].TryDeserializeProtobuf<T8>(out item8)) &&
                          (list.Count < 9 || list[8].TryDeserializeProtobuf<T9>(out item9)) &&
                          (list.Count < 10 || list[9].TryDeserializeProtobuf<T10>(out item10));
        }

        /// <summary>
        /// Null-safe emptiness test used by the List&lt;byte[]&gt; overloads below. A null list
        /// gives false rather than throwing.
        /// </summary>
        public static bool IsHasAnyElement(this List<byte[]> args) => args != null && args.Count > 0;
        public static byte? GetFirstArg(this List<byte[]> args)
        {
            // A null or empty list gives null. Unlike the byte[] overload, this does not test
            // args[0].Length, so it expects a non-empty first element; an empty one makes
            // args[0][0] throw IndexOutOfRangeException.
            return !args.IsHasAnyElement() ? null : (byte?)args[0][0];
        }
        /// <summary>
        /// Same test as the byte[] overload, but on a list that is already parsed, for example by
        /// GetList or ValidateArgList, so the envelope is not parsed again. It assumes the same
        /// non-empty first element.
        /// </summary>
        public static bool ValidateFirstArg(this List<byte[]> args, byte bTargetValue)
            => args.IsHasAnyElement() && args[0][0] == bTargetValue;

        /// <summary>
        /// Returns the same result as ValidateFirstArg on a list for every input.
        /// </summary>
        public static bool ValidateArgs(this List<byte[]> args, byte bTargetValue) {
            return args.IsHasAnyElement() && args[0][0] == bTargetValue;
        }
        /// <summary>
        /// List form of ValidateArgs&lt;T1&gt; on bytes. A dispatcher can parse the envelope once,
        /// read the code with GetFirstArg, then call the matching overload on the same list.
        /// Element 0 stays the command and items start at index 1.
        /// </summary>
        public static bool ValidateArgs<T1>(this List<byte[]> args, byte bTargetValue, out T1 item1)
        {
            item1 = default;
            return args.ValidateFirstArg(bTargetValue) && (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1));
        }
        /// <summary>
        /// Example: the list from ListToByteArrayList(0xB1, 7, "ab"), read with 0xB1 as &lt;int,
        /// string&gt;, gives true, item1 7 and item2 "ab".
        /// </summary>
        public static bool ValidateArgs<T1, T2>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2)
        {
            item1 = default;
            item2 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2));
        }
        /// <summary>
        /// There is no envelope parse here that could fail. False comes only from a null or empty
        /// list, a wrong code, or an element that does not parse as its type.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3));
        }
        /// <summary>
        /// Elements are parsed straight from the caller's list, and the list itself is not changed.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4));
        }
        /// <summary>
        /// The count guards work as in the byte[] overloads: args.Count &lt; k + 1 lets item k keep
        /// its default instead of indexing past the end.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T6>(out item6));
        }
        /// <summary>
        /// On false, the items before the first failing element keep their parsed values and the
        /// items after it stay default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T7>(out item7));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 9 || args[8].TryDeserializeProtobuf<T8>(out item8));
        }
        /// <summary>
        /// Nine items from list indices 1 to 9. The command byte at index 0 is checked but never
        /// returned through an out value.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 9 || args[8].TryDeserializeProtobuf<T8>(out item8)) &&
                          (args.Count < 10 || args[9].TryDeserializeProtobuf<T9>(out item9));
        }
        /// <summary>
        /// Widest list form with a command code: indices 1 to 10 map to item1 to item10.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this List<byte[]> args, byte bTargetValue, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out T10 item10)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            item10 = default;
            return args.ValidateFirstArg(bTargetValue) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 9 || args[8].TryDeserializeProtobuf<T8>(out item8)) &&
                          (args.Count < 10 || args[9].TryDeserializeProtobuf<T9>(out item9)) &&
                          (args.Count < 11 || args[10].TryDeserializeProtobuf<T10>(out item10));
        }
        // without ControlByte Validation
        public static bool ValidateArgs<T1>(this List<byte[]> args, out T1 item1)
        {
            item1 = default;
            // Unlike the byte[] overloads without a control byte, a null or empty list gives false
            // here, because IsHasAnyElement needs at least one element. So whenever the result is
            // true, item1 was parsed from index 0.
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1));
        }
        public static bool ValidateArgs<T1, T2>(this List<byte[]> args, out T1 item1, out T2 item2)
        {
            item1 = default;
            item2 = default;
            // Example: a list holding only protobuf(3), read as <int, string>, gives true, item1 3
            // and item2 null.
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2));
        }
        public static bool ValidateArgs<T1, T2, T3>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            // Items map to indices 0 to 2. With ListToByteArrayList as the sender, a leading byte
            // or small int would sit at index 0 as a raw byte, not as protobuf bytes.
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3));
        }
        public static bool ValidateArgs<T1, T2, T3, T4>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4));
        }
        /// <summary>
        /// A two-element list runs the clauses for indices 0 and 1 and leaves item3 to item5 at
        /// default through their count guards.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T6>(out item6));
        }
        /// <summary>
        /// The clauses stop at the first element that fails, so the result tells only that some
        /// element from index 0 to 6 did not parse, not which one.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T7>(out item7));
        }
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T8>(out item8));
        }
        /// <summary>
        /// Nine items from indices 0 to 8. Elements beyond index 8 are ignored.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T8>(out item8)) &&
                          (args.Count < 9 || args[8].TryDeserializeProtobuf<T9>(out item9));
        }
        /// <summary>
        /// Widest list form without a command code: indices 0 to 9 map to item1 to item10, and
        /// every out value starts at default so each early false leaves the unread items at
        /// default.
        /// </summary>
        public static bool ValidateArgs<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(this List<byte[]> args, out T1 item1, out T2 item2, out T3 item3, out T4 item4, out T5 item5, out T6 item6, out T7 item7, out T8 item8, out T9 item9, out T10 item10)
        {
            item1 = default;
            item2 = default;
            item3 = default;
            item4 = default;
            item5 = default;
            item6 = default;
            item7 = default;
            item8 = default;
            item9 = default;
            item10 = default;
            return args.IsHasAnyElement() && (args.Count < 1 || args[0].TryDeserializeProtobuf<T1>(out item1)) &&
                          (args.Count < 2 || args[1].TryDeserializeProtobuf<T2>(out item2)) &&
                          (args.Count < 3 || args[2].TryDeserializeProtobuf<T3>(out item3)) &&
                          (args.Count < 4 || args[3].TryDeserializeProtobuf<T4>(out item4)) &&
                          (args.Count < 5 || args[4].TryDeserializeProtobuf<T5>(out item5)) &&
                          (args.Count < 6 || args[5].TryDeserializeProtobuf<T6>(out item6)) &&
                          (args.Count < 7 || args[6].TryDeserializeProtobuf<T7>(out item7)) &&
                          (args.Count < 8 || args[7].TryDeserializeProtobuf<T8>(out item8)) &&
                          (args.Count < 9 || args[8].TryDeserializeProtobuf<T9>(out item9)) &&
                          (args.Count < 10 || args[9].TryDeserializeProtobuf<T10>(out item10));
        }
    }
}

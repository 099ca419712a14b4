using RensaRel.Serialization;
using Xunit;

namespace GpsFenriRia.Tests
{
    // The app's own protobuf helper.
    public class ProtobufSerializerTests
    {
        [Fact]
        public void CommandByteWithTypedArgumentsRoundTrips()
        {
            byte[] message = ProtobufSerializer.ListToByteArray(0xB1, "ab", 300, 5L);

            Assert.True(message.ValidateArgs(0xB1, out string text, out int number, out long big));
            Assert.Equal("ab", text);
            Assert.Equal(300, number);
            Assert.Equal(5L, big);
            // A small int after the command byte is read back as an int too.
            Assert.True(ProtobufSerializer.ListToByteArray(0xB1, 7).ValidateArgs(0xB1, out int seven));
            Assert.Equal(7, seven);
            Assert.Equal((byte)0xB1, message.GetFirstArg());
            // A byte[] goes in unchanged, so the receiver reads it as the raw element.
            Assert.Equal(new byte[] { 9, 8 }, ProtobufSerializer.ListToByteArray(0xB1, new byte[] { 9, 8 }).GetList()[1]);

            // A wrong command byte is refused, and so is a payload where a single byte is wanted.
            Assert.False(message.ValidateArgs(0xB2, out string _, out int _, out long _));
            Assert.False(message.ValidateArgs(0xB1, out byte? first));
            Assert.Equal((byte)0xB1, first);
            Assert.True(ProtobufSerializer.ListToByteArray(0xB1).ValidateArgs(0xB1, out byte? _));
        }

        [Fact]
        public void Base64AndBrokenInput()
        {
            string base64 = new List<string> { "x", "y" }.SerializeProtobufBase64();
            Assert.Equal(new List<string> { "x", "y" }, base64.DeserializeProtobufBase64<List<string>>());

            byte[] broken = { 0xFF, 0xFF, 0xFF };
            Assert.Null(broken.GetList());
            Assert.False(broken.ValidateArgs(0xB1));
            Assert.Null(broken.GetFirstArg());

            // Messages that parse to no element, or to an empty first one, are refused.
            foreach (byte[] empty in new[] { new byte[] { 0x10, 0x01 }, new byte[] { 0x0A, 0x00 } })
            {
                Assert.False(empty.ValidateArgs(0xB1));
                Assert.False(empty.ValidateArgs(0xB1, out int _));
            }
        }
    }
}

using System.IO;
using System.Text;
using ProtoBuf;
using Xunit;

namespace Tests
{
    public class MessagingTests
    {
        [Fact]
        public void PCMMessageSurvivesLengthPrefixedFraming()
        {
            var sent = new PCMMessage
            {
                Msgmodule = PCMMessageModule.WirelessMgmtProtoType,
                Msgcategory = "connect_best_ap",
                Messageproto = Encoding.UTF8.GetBytes("{\"isconnect\":2}"),
                Identiy = 7,
            };
            var stream = new MemoryStream();
            Serializer.SerializeWithLengthPrefix(stream, sent, PrefixStyle.Base128);
            Serializer.SerializeWithLengthPrefix(stream, new PCMMessage { Msgmodule = PCMMessageModule.UIMODULE }, PrefixStyle.Base128);
            stream.Position = 0;

            var first = Serializer.DeserializeWithLengthPrefix<PCMMessage>(stream, PrefixStyle.Base128);
            var second = Serializer.DeserializeWithLengthPrefix<PCMMessage>(stream, PrefixStyle.Base128);

            Assert.Equal(PCMMessageModule.WirelessMgmtProtoType, first.Msgmodule);
            Assert.Equal("connect_best_ap", first.Msgcategory);
            Assert.Equal("{\"isconnect\":2}", Encoding.UTF8.GetString(first.Messageproto));
            Assert.Equal(7, first.Identiy);
            Assert.Equal(PCMMessageModule.UIMODULE, second.Msgmodule);
        }
    }
}

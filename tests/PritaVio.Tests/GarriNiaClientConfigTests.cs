/*
 * Checks saving, reading and token checks of GarriNiaClientConfig. Read is expected to give null
 * both for a missing file and for a saved file whose token fails ValidateToken, and ValidateToken
 * reports through its out message why a token is refused.
 */
using System;
using System.IO;
using PritaVio.Config;
using Xunit;

namespace PritaVio.Tests
{
    public class GarriNiaClientConfigTests
    {
        [Fact]
        public void Read_OfASavedConfigWithAWrongCheckCode_IsNull()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                // ValidateToken refuses this token, as the theory below shows, so Read must refuse
                // the saved file.
                var config = new GarriNiaClientConfig { uuid = "u-1", MemberUName = "someone", Token = "123456_not-the-code" };

                config.Save(dir);

                var file = Path.Combine(dir, GarriNiaClientConfig.fileName);
                // Save writes the token as plain element text in a file with the fixed name inside
                // the given folder.
                Assert.Contains("<Token>123456_not-the-code</Token>", File.ReadAllText(file));
                Assert.Null(GarriNiaClientConfig.Read(file));
                Assert.Null(GarriNiaClientConfig.Read(Path.Combine(dir, "missing.Config")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A null token gets the not-found message, a token with no valid check code fails the
        /// check whether or not it has a suffix, and the offline form passes with an empty message.
        /// </summary>
        [Theory]
        [InlineData(null, false, "Token不存在，请先获取授权")]
        [InlineData("123456_not-the-code", false, "Token校验码验证失败")]
        [InlineData("123456", false, "Token校验码验证失败")]
        [InlineData("OFFLINE_TOKEN_638000000000000000_OFFLINE_CODE", true, "")]
        public void ValidateToken(string token, bool valid, string error)
        {
            var config = new GarriNiaClientConfig { Token = token };

            Assert.Equal(valid, config.ValidateToken(out var message));
            Assert.Equal(error, message);
        }
    }
}

/*
 * Drives the test client's command parser, Program.Execute, against the running service through a
 * TestClient proxy, with all output going to one StringWriter. Every command, including malformed
 * or unknown ones, returns true except quit, which returns false. The assertions read the first
 * four output lines in command order, so each of the first four commands must write exactly one
 * line.
 */
using System.IO;
using Bravevex.EMS.ImageCaptureTestClient;
using Xunit;

namespace ImageCaptureService.Tests
{
    [Collection("service")]
    public class TestClientTests
    {
        /// <summary>
        /// The fixture parameter is unused; the Collection attribute alone makes the service
        /// process run for these tests.
        /// </summary>
        public TestClientTests(ServiceFixture service)
        {
        }

        [Fact]
        public void Typed_commands_run_operations_and_answer_mistakes_with_a_line()
        {
            using (var client = new TestClient())
            {
                var output = new StringWriter();
                Assert.True(Program.Execute(client.Proxy, "api", output));
                Assert.True(Program.Execute(client.Proxy, "start NoSuchDevice", output));
                Assert.True(Program.Execute(client.Proxy, "startversion", output));
                Assert.True(Program.Execute(client.Proxy, "fly", output));
                Assert.False(Program.Execute(client.Proxy, "quit", output));
                // Splitting on '\n' leaves a '\r' on each line when the writer uses CRLF, so the
                // comparisons trim or only match a prefix or substring.
                var lines = output.ToString().Split('\n');
                Assert.Equal("ApiVersion: 21", lines[0].Trim());
                Assert.Contains("'NoSuchDevice' is not one of LoopBackTest", lines[1]);
                Assert.StartsWith("Cannot run 'startversion'", lines[2]);
                Assert.StartsWith("Unknown command 'fly'", lines[3]);
            }
        }
    }
}

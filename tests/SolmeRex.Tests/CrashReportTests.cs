using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using CrashReporter;
using Xunit;

namespace SolmeRex.Tests
{
    public class CrashReportTests
    {
        /// <summary>
        /// The same file the application writes, so running the tests adds to and deletes the
        /// current user's report file.
        /// </summary>
        private static readonly string ReportFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".pelrerex", "CrashReport.dat");

        [Fact]
        public void CommittedReportsAreSentToTheServiceAndTheFileIsDeleted()
        {
            var marker = Guid.NewGuid().ToString();
            var report = new KatastrofaReport("tests");
            report.AddToReport(new KatastrofaObject(new Exception(marker), "first"));
            Assert.True(report.CommitToDisk());
            report.AddToReport(new KatastrofaObject("second " + marker));
            Assert.True(report.CommitToDisk());
            // Two commits give two lines, so each commit appends instead of overwriting.
            Assert.Equal(2, File.ReadAllLines(ReportFile).Length);

            Assert.True(report.UploadToEndpoint(DIPInterface.Instance.GetBestServer()));
            Assert.False(File.Exists(ReportFile));

            var received = new string[0];
            // Polls at most 100 times, 100 ms apart, so it waits up to about 10 seconds for both
            // marked lines. If CRASH_REPORTS is unset, File.Exists gives false and the loop just
            // runs out.
            for (var i = 0; i < 100 && received.Length < 2; i++, Thread.Sleep(100))
            {
                var file = Environment.GetEnvironmentVariable("CRASH_REPORTS");
                received = File.Exists(file) ? File.ReadAllLines(file).Where(x => x.Contains(marker)).ToArray() : received;
            }
            Assert.Equal(2, received.Length);
            // Each line is one JSON report that starts with the session version given to the
            // constructor.
            Assert.All(received, x => Assert.StartsWith("{\"session\":{\"version\":\"tests\"", x));
        }

        [Fact]
        public void AReportThatFailsToSendIsKeptForTheNextUpload()
        {
            var report = new KatastrofaReport("tests");
            report.AddToReport(new KatastrofaObject("unsent"));
            Assert.True(report.CommitToDisk());

            // Returns true even though nothing listens on port 1. The kept file is then read back
            // with retries, and an IOException counts as not yet readable.
            Assert.True(report.UploadToEndpoint("localhost:1"));

            var kept = new string[0];
            for (var i = 0; i < 100 && kept.Length == 0; i++, Thread.Sleep(100))
                try { kept = File.ReadAllLines(ReportFile); } catch (IOException) { }
            Assert.Single(kept);
            // Deletes the kept report so later tests start without it.
            File.Delete(ReportFile);
        }

        [Fact]
        public void NothingIsSentWithoutAReportFile()
        {
            File.Delete(ReportFile);

            Assert.False(new KatastrofaReport("tests").UploadToEndpoint("localhost:1"));
        }

        [Fact]
        public void BuildStripperDropsTheBuildMetadata()
        {
            // Everything from the plus sign on is dropped, and a version without one comes back
            // unchanged.
            Assert.Equal("1.2.3", VersionUtilities.BuildStripper("1.2.3+4a5b6c"));
            Assert.Equal("1.2.3", VersionUtilities.BuildStripper("1.2.3"));
        }
    }
}

/*
 * Runs PublicationUtils on the seeded Published database in one ordered test. It first generates
 * the merge-publication article script and checks it line by line. It then drops the publication
 * and recreates it with a new snapshot folder, expecting the same articles back. It shares the
 * Published database with DatabaseUtilTests through the SeededStandIn collection.
 */
using System;
using Rennora.TASKMobile.Utilities.DbUpgradeTools;
using Xunit;

namespace Tests.DbUpgradeTools
{
    [Collection("SeededStandIn")]
    public class PublicationTests
    {
        readonly SeededStandIn f;
        public PublicationTests(SeededStandIn f) { this.f = f; }

        [Fact]
        public void U7_Publication_DroppedAndRecreatedFromItsArticleScript()
        {
            var publication = new PublicationUtils(f.Server, "Published", f.User, f.Password);
            string script = publication.GenerateArticlesScript();
            // Splitting on newlines with empty entries removed leaves three lines: the TM_TASK
            // article, a second article, and the merge filter that joins TM_TASK_NOTE to TM_TASK.
            string[] lines = script.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            Assert.Contains("@article = N'TM_TASK',", lines[0]);
            Assert.Contains("@schema_option = 0x0000000008035FD1,", lines[0]);
            Assert.Contains("@identityrangemanagementoption = N'manual',", lines[0]);
            // The quotes inside the filter clause come out doubled, as a T-SQL N'' literal needs.
            Assert.Contains("@subset_filterclause = N'TSK_CODE = ''Open''',", lines[0]);
            Assert.Contains("@subscriber_upload_options = 2,", lines[1]);
            Assert.Contains("@identityrangemanagementoption = N'auto',", lines[1]);
            Assert.StartsWith("exec sp_addmergefilter", lines[2]);
            Assert.Contains("@article = N'TM_TASK_NOTE',  @filtername = N'TM_TASK_NOTE_TM_TASK',  @join_articlename = N'TM_TASK'", lines[2]);
            // For an unchanged script, UpdateArticles returns it as it is.
            Assert.Equal(script, publication.UpdateArticles(script));

            // DropPublication returns the snapshot folder the publication had; afterwards no
            // articles remain, and the snapshot agent cannot start.
            Assert.Equal(@"\\files\snapshots", publication.DropPublication());
            Assert.Equal("", publication.GenerateArticlesScript());
            Assert.False(publication.StartSnapshotAgent());

            publication.CreatePublication(@"\\files\snapshots2");
            // Recreating the publication restores the same articles, so the regenerated script
            // equals the one taken before the drop.
            Assert.Equal(script, publication.GenerateArticlesScript());
            Assert.True(publication.StartSnapshotAgent());
            Assert.Equal(@"\\files\snapshots2", publication.DropPublication());
        }
    }
}

/*
 * Runs each of the snap-in's main jobs end to end against the seeded server, starting from the
 * fresh host and snap-in that SnapinTest gives every test. Each job goes through a node, its menu
 * items, its double-click or delete events, and the dialogs Ui.Run answers. Every result is then
 * checked twice: in the rows the result pane shows and in the service's own data. Row picks count
 * from 0, and each Pick replaces the one before it.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using Ironring.Management.MMC;
using LinkAlgorithmServer;
using Xunit;

namespace MMCLinkAlgorithm.Tests
{
    /// <summary>One test a job, through the nodes, menus, events and dialogs of the snap-in.</summary>
    public class JobTests : SnapinTest
    {
        [Fact]
        public void LoadsTreeImagesAndAbout()
        {
            // The display name ends in a space and carries the port the test host listens on.
            Assert.Equal("EIS Link Algorithm Management (localhost:" + Port + ") ", Snapin.RootNode.DisplayName);
            Assert.Equal(new[] { "Link Algorithm", "Match", "Conflicts" }, Snapin.RootNode.Children.Select(n => n.DisplayName));
            Assert.Equal(4, Snapin.ScopeImages.Count);
            Assert.Equal(3, BaseNode.DefaultResultPaneImages.Icons.Count);
            TestAbout about = new TestAbout();
            Assert.Equal("MMC Link Algorithm Management", about.Description);
            Assert.Equal(4, about.LoadImages().Count);
        }

        [Fact]
        public void RootSelectConnectionConfigurationAndDelete()
        {
            BaseNode root = Snapin.RootNode;
            root.Select();
            Assert.Equal(new[] { true, true, true }, Snapin.ResultViewConsole.Verbs.Enabled.Values);
            Assert.StartsWith("The windows service", Snapin.ResultViewConsole.StatusText);

            // The old server goes away: the three lists can only come from the new one.
            int newPort = FreePort();
            // The new host starts before the old one closes; Server is then swapped so that
            // Dispose closes the new one.
            ServiceHost newServer = LinkAlgorithmService.Start(newPort, Path.Combine(Dir, "seed.txt"));
            Server.Close();
            Server = newServer;
            try
            {
                // A port that makes no address is not saved: the dialog stays open for a new one.
                Assert.Equal(new[] { "Enter a valid server and port" }, Ui.Run(() => Menu(root, "Connection Configuration"), f =>
                {
                    Ui.Set(f, "textBoxPort", newPort + "x");
                    Ui.Click(f, "buttonOk");
                    Assert.Equal(DialogResult.None, f.DialogResult);
                    Ui.Set(f, "textBoxPort", newPort.ToString());
                    Ui.Click(f, "buttonOk");
                }));
                Assert.Equal("EIS Link Algorithm Management (localhost:" + newPort + ") ", root.DisplayName);
                Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Dir, "MMCLinkAlgorithm.dll"));
                // The port is saved in the dll's config file, not only shown in the display name.
                Assert.Equal(newPort.ToString(), config.AppSettings.Settings["ServiceEndpointPort"].Value);
                // These are the seed's seven traits, two functions and three conflicts, which can
                // only have been read from the new host.
                Assert.Equal(new[] { 7, 2, 3 }, root.Children.Select(n => ((ReportNode)n).Items.Count));
            }
            finally
            {
                // Sets UtilLinkAlgorithm's static ServiceEndpointPort back to the class's port,
                // even when a step above fails.
                UtilLinkAlgorithm.GetProperty("ServiceEndpointPort").SetValue(null, Port.ToString());
            }

            root.Delete();
            Assert.Null(Snapin.RootNode);
        }

        [Fact]
        public void LinkTraitsListNewModifyDeleteRefresh()
        {
            ReportNode node = Select(0);
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Column(node, "Link Trait ID"));

            Ui.Run(() => Menu(node, "New"), f =>
            {
                Ui.Set(f, "comboBoxEntityTypeId", "PRACTITIONER");
                Ui.Set(f, "comboBoxTraitId", "BIRTHDATE");
                Ui.Set(f, "comboBoxMatch", "Exact");
                Ui.Click(f, "buttonSave");
            });
            // The new row is added at index 7, and the server gave it the next ID, 8.
            Assert.Equal(new[] { "PRACTITIONER", "BIRTHDATE", "", "Exact", "8", "LINK", "AND" }, node.Items[7].Text);
            Assert.Equal("BIRTHDATE", Service.GetLinkTrait(8).TraitIdentifier);

            Pick(node, 7);
            Ui.Run(() => Menu(node, "Modify"), f =>
            {
                Ui.Set(f, "comboBoxMatch", "Soundex");
                Ui.Click(f, "buttonSave");
            });
            // A double-click on the picked row also opens a dialog with a Save button, and its
            // change lands on the same row.
            Ui.Run(node.DoubleClick, f =>
            {
                Ui.Set(f, "comboBoxType", "CONFLICT");
                Ui.Click(f, "buttonSave");
            });
            Assert.Equal(new[] { "PRACTITIONER", "BIRTHDATE", "", "Soundex", "8", "CONFLICT", "AND" }, node.Items[7].Text);
            Assert.Equal("CONFLICT", Service.GetLinkTrait(8).LinkType);

            // Indexes 5 and 6 are the rows with IDs 6 and 7; Ui.Run answers the confirmation Yes,
            // and no other dialog is expected.
            Pick(node, 5, 6);
            Assert.Equal(new[] { "Are you sure you want to delete selected rows?" }, Ui.Run(node.OnDelete));
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "8" }, Column(node, "Link Trait ID"));
            Assert.Equal(6, Service.GetAllLinkTraits().Count);

            // This row is deleted on the server only, so it leaves the list only after OnRefresh.
            Service.DeleteTraitFromLinkAlgorithm(8);
            node.OnRefresh();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Column(node, "Link Trait ID"));
        }

        [Fact]
        public void MatchFunctionsListNewDeleteRefresh()
        {
            ReportNode node = Select(1);
            Assert.Equal(new[] { "Exact", "Soundex" }, Column(node, "Match Function"));

            foreach (string name in new[] { "Levenshtein", "Jaro" })
                Ui.Run(() => Menu(node, "New"), f =>
                {
                    Ui.Set(f, "textBoxMatch", name);
                    Ui.Click(f, "buttonSave");
                });
            Assert.Equal(new[] { "Exact", "Soundex", "Levenshtein", "Jaro" }, Column(node, "Match Function"));

            // Indexes 2 and 3 are the two functions just added; the server's list afterwards shows
            // that the delete reached it.
            Pick(node, 2, 3);
            Ui.Run(node.OnDelete);
            Assert.Equal(new[] { "Exact", "Soundex" }, Column(node, "Match Function"));
            Assert.Equal(new[] { "Exact", "Soundex" }, Service.GetAllFunctions());

            Service.InsertFunction("Jaro");
            // The Refresh menu item reloads the list, so the function inserted on the server
            // appears.
            Menu(node, "Refresh");
            Assert.Equal(new[] { "Exact", "Soundex", "Jaro" }, Column(node, "Match Function"));
        }

        [Fact]
        public void ConflictsListResolveRefresh()
        {
            ReportNode node = Select(2);
            Assert.Equal(new[] { "John Smith", "Mary Jones", "Paul Brown" }, Column(node, "Existing Entity Name"));
            Assert.Equal(new[] { "Jon Smyth", "Marie Jones", "Paul Braun" }, Column(node, "Conflicting Entity Name"));

            // Index 0 is John Smith's conflict. Once it is resolved as a link, the rows shift, so
            // the next Pick(node, 0) takes Mary Jones's conflict, which is then kept apart by
            // double-click.
            Pick(node, 0);
            Ui.Run(() => Menu(node, "Resolve"), f =>
            {
                Ui.Set(f, "radioButtonLink", true);
                Ui.Click(f, "buttonResolve");
            });
            Pick(node, 0);
            Ui.Run(node.DoubleClick, f =>
            {
                Ui.Set(f, "radioButtonKeepApart", true);
                Ui.Click(f, "buttonResolve");
            });
            Assert.Equal(new[] { "Paul Brown" }, Column(node, "Existing Entity Name"));
            Assert.Single(Service.GetConflicts());

            var conflict = Service.GetConflicts().Single();
            // Resolved on the server alone; only the Refresh menu item then empties the list.
            Service.ResolveConflict(conflict.Key, conflict.Value, false);
            Menu(node, "Refresh");
            Assert.Empty(node.Items);
        }
    }
}

/*
 * Checks the rules the snap-in's dialogs enforce and what it does when the server refuses, has
 * changed underneath it, or is gone. Refusals come back as message box texts, which Ui.Run
 * collects in order. The tests check those texts and that the rows on screen and on the server are
 * left as they were. One test checks that lists left empty by a failed load fill on the next
 * RefreshReportTable. The last checks that a DllConfig scope makes ConfigurationManager read the
 * dll's config only until it is disposed.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ironring.Management.MMC;
using LinkAlgorithmServer;
using MinoTia.DllConfig;
using Xunit;

namespace MMCLinkAlgorithm.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests : SnapinTest
    {
        [Fact]
        public void LinkTraitViewChecksAndServerFaultsKeepTheDialogOpen()
        {
            ReportNode node = Select(0);
            // One entry per Save click: true when that click left the dialog open.
            List<bool> open = new List<bool>();
            ComboBox forcedOperator = null;
            List<string> messages = Ui.Run(() => Menu(node, "New"), f =>
            {
                System.Action save = () =>
                {
                    Ui.Click(f, "buttonSave");
                    open.Add(f.DialogResult == DialogResult.None);
                };
                // Each save below fails on one more missing field: an empty form fails on the
                // trait; UID then asks for a detail; NAME moves on to the missing entity type;
                // then come the cleared link type, the missing match function and the cleared
                // operator.
                save();
                Ui.Set(f, "comboBoxTraitId", "UID");
                save();
                Ui.Set(f, "comboBoxTraitId", "NAME");
                save();
                Ui.Set(f, "comboBoxEntityTypeId", "PATIENT");
                Ui.Set(f, "comboBoxType", null);
                save();
                Ui.Set(f, "comboBoxType", "LINK");
                save();
                Ui.Set(f, "comboBoxMatch", "Exact");
                Ui.Set(f, "comboBoxOperator", null);
                save();
                // ADDRESS (AD) allows no OR: the operator is forced to AND
                Ui.Set(f, "comboBoxTraitId", "ADDRESS");
                // Kept so the test can check, after the run, that the operator became AND.
                forcedOperator = Ui.Get<ComboBox>(f, "comboBoxOperator");
                Assert.False(forcedOperator.Enabled);
                // GENDER (CS) allows OR, but the previous PRACTITIONER LINK condition is UID (II)
                Ui.Set(f, "comboBoxEntityTypeId", "PRACTITIONER");
                Ui.Set(f, "comboBoxTraitId", "GENDER");
                Ui.Set(f, "comboBoxOperator", "OR");
                save();
                Ui.Set(f, "comboBoxTraitId", "UID");
                // With a detail given, UID passes the field checks and fails only because it is
                // already in the PRACTITIONER LINK algorithm, as the last message says.
                Ui.Set(f, "textBoxDetail", "2.16.840.1.113883.4.6");
                save();
                Ui.Click(f, "buttonCancel");
            });
            Assert.Equal(new[]
            {
                "Select a trait identifier", "Add a detail", "Select an entity type", "Select a link type",
                "Select a function for match", "Select an operator for match",
                "II datatype (previous condition in this algorithm) is incompatible with OR operator !",
                "The trait 'UID' is already in the LINK algorithm of the entity type 'PRACTITIONER'"
            }, messages);
            // Eight Save clicks, none of which closed the dialog; choosing ADDRESS triggered no
            // save.
            Assert.Equal(Enumerable.Repeat(true, 8), open);
            Assert.Equal("AND", forcedOperator.SelectedItem);
            // The cancelled dialog added nothing, either on screen or on the server.
            Assert.Equal(7, node.Items.Count);
            Assert.Equal(7, Service.GetAllLinkTraits().Count);
        }

        [Fact]
        public void ModifyChecksTheFirstConditionAndKeepsTheRowOnAFault()
        {
            ReportNode node = Select(0);
            // Index 3 is the row with ID 4, a PATIENT CONFLICT trait matched by Soundex.
            Pick(node, 3);
            List<string> messages = Ui.Run(() => Menu(node, "Modify"), f =>
            {
                // GENDER with OR fails because this row is the first condition of its algorithm;
                // BIRTHDATE with AND then fails as a duplicate.
                Ui.Set(f, "comboBoxTraitId", "GENDER");
                Ui.Set(f, "comboBoxOperator", "OR");
                Ui.Click(f, "buttonSave");
                Ui.Set(f, "comboBoxTraitId", "BIRTHDATE");
                Ui.Set(f, "comboBoxOperator", "AND");
                Ui.Click(f, "buttonSave");
                Ui.Click(f, "buttonCancel");
            });
            Assert.Equal(new[]
            {
                "First condition in algorithm (link type: CONFLICT, entity type: PATIENT) should use AND operator",
                "The trait 'BIRTHDATE' is already in the CONFLICT algorithm of the entity type 'PATIENT'"
            }, messages);
            Assert.Equal(new[] { "PATIENT", "NAME", "", "Soundex", "4", "CONFLICT", "AND" }, node.Items[3].Text);
            Assert.Equal("NAME", Service.GetLinkTrait(4).TraitIdentifier);
        }

        [Fact]
        public void MatchFaultsReachTheAdministratorAndKeepTheRows()
        {
            ReportNode node = Select(1);
            List<string> messages = Ui.Run(() => Menu(node, "New"), f =>
            {
                // One dialog tries three names in turn: an empty name, one unknown on the server,
                // and one already registered; each is refused, and the dialog stays open until
                // Cancel.
                foreach (string name in new[] { "", "Fuzzy", "Exact" })
                {
                    Ui.Set(f, "textBoxMatch", name);
                    Ui.Click(f, "buttonSave");
                }
                Ui.Click(f, "buttonCancel");
            });
            // Both seed functions are picked; the confirmation is answered Yes, and the delete is
            // then refused because a link trait uses Exact.
            Pick(node, 0, 1);
            messages.AddRange(Ui.Run(node.OnDelete));
            Assert.Equal(new[]
            {
                "The function name is empty", "Match function 'Fuzzy' does not exist on the server",
                "Match function 'Exact' is already registered", "Are you sure you want to delete selected rows?"
            }, messages.Take(4));
            // Only the start of the fifth message is checked.
            Assert.StartsWith("Match function 'Exact' is used by link trait", messages[4]);
            Assert.Equal(new[] { "Exact", "Soundex" }, Column(node, "Match Function"));
        }

        [Fact]
        public void ChangesMadeElsewhereAreReportedAndTheRowsKept()
        {
            ReportNode traits = Select(0);
            // Removed on the server only, so the list still shows ID 7 at index 6 when the snap-in
            // deletes it.
            Service.DeleteTraitFromLinkAlgorithm(7);
            Pick(traits, 6);
            List<string> messages = Ui.Run(traits.OnDelete);

            ReportNode conflicts = Select(2);
            KeyValuePair<MinoTia.HL7.ITS.Extension.EIS.Entity, MinoTia.HL7.ITS.Extension.EIS.Entity> conflict = Service.GetConflicts().First();
            // Resolved on the server while the list still shows this conflict at index 0.
            Service.ResolveConflict(conflict.Key, conflict.Value, true);
            Pick(conflicts, 0);
            messages.AddRange(Ui.Run(conflicts.DoubleClick, f =>
            {
                // Resolve with no option chosen fails the dialog's own check; with Link chosen,
                // the request reaches a server that no longer holds the conflict.
                Ui.Click(f, "buttonResolve");
                Ui.Set(f, "radioButtonLink", true);
                Ui.Click(f, "buttonResolve");
                Ui.Click(f, "buttonCancel");
            }));
            Assert.Equal(new[]
            {
                "Are you sure you want to delete selected rows?", "The link trait 7 does not exist",
                "Select a resolving option", "The conflict is not stored"
            }, messages);
            // Neither failure removes the stale rows: the lists still show 7 and 3.
            Assert.Equal(7, traits.Items.Count);
            Assert.Equal(3, conflicts.Items.Count);
        }

        [Fact]
        public void AFailedLoadIsRetriedByTheNextCheck()
        {
            // With the server down, both lists load empty, and the failed loads raise at least one
            // message box.
            Server.Close();
            MatchFunctionNode match = null;
            ConflictNode conflicts = null;
            Assert.NotEmpty(Ui.Run(() =>
            {
                match = (MatchFunctionNode)Select(1);
                conflicts = (ConflictNode)Select(2);
            }));
            Assert.Empty(match.Items);
            Assert.Empty(conflicts.Items);

            // Started on the same port, so the snap-in reaches it without new configuration.
            Server = LinkAlgorithmService.Start(Port, Path.Combine(Dir, "seed.txt"));
            match.RefreshReportTable();
            conflicts.RefreshReportTable();
            Assert.Equal(2, match.Items.Count);
            Assert.Equal(3, conflicts.Items.Count);
        }

        [Fact]
        public void DllConfigReadsTheDllsConfigOnlyInsideItsScope()
        {
            // The test process's own config has no such key, so null shows that the dll's config
            // is not being read.
            Assert.Null(ConfigurationManager.AppSettings["ServiceEndpointServer"]);
            using (new DllConfig(Dir, "MMCLinkAlgorithm.dll.config"))
            {
                Assert.Equal("localhost", ConfigurationManager.AppSettings["ServiceEndpointServer"]);
                Assert.NotNull(ConfigurationManager.GetSection("system.serviceModel/client"));
            }
            Assert.Null(ConfigurationManager.AppSettings["ServiceEndpointServer"]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Quartz;
using Quartz.Impl;
using Ralsalio.Card;
using Ralsalio.Outlook;
using Stubs.Office;
using Xunit;

namespace Ralsalio.Tests
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Outlook's part, played by the stand-in Outlook: it holds a few contacts and mails, starts the add-in (ThisAddIn) as
    /// Outlook does, calls its ribbon and runs its synchronisation jobs through the add-in's scheduler.
    /// </summary>
    public class OutlookFixture : IDisposable
    {
        public readonly OutlookHost Host;
        public readonly string Signatures;

        public OutlookFixture()
        {
            TestEnv.Init();
            TestEnv.NewSharedDatabase();

            // a business card downloaded into the cards index: one that can be a contact
            using (var index = new CardsIndex())
            {
                index.Open(Env.CardsIndexFolder);
                index.BeginTransaction();
                index.Add(IndexTests.CardJson("OL01", 1, 2, "Outlook Widgets"), null, null, new Audit { IsLatest = true, FromDownload = true, CardOwnership = CardOwnership.Collected });
                index.CommitTransaction();
            }

            Signatures = TestEnv.NewFolder("signatures");
            GlobalClass.SignatureFolder = Signatures;

            Host = new OutlookHost();
            Host.AddContact("Ann Smith", "ann@example.com");
            Host.AddContact("Bob Jones", "bob@example.com");
            Host.AddMail("Hello", "bob@example.com");
            Host.StartAddIn(typeof(ThisAddIn));
        }

        public void Dispose()
        {
            Host.Quit();
        }
    }

    public class OutlookTests : IClassFixture<OutlookFixture>
    {
        private readonly OutlookFixture Fixture;
        /// <summary>Office's side of the add-in's ribbon: it loads the customUI and calls the callbacks it names.</summary>
        private OutlookRibbon Ribbon { get { return Fixture.Host.Ribbon; } }

        public OutlookTests(OutlookFixture Fixture) { this.Fixture = Fixture; }

        /// <summary>The add-in's scheduler as Quartz holds it (the factory hands back the named one).</summary>
        private static IScheduler Scheduler()
        {
            return TestEnv.Scheduler(Product.OutlookAddIn);
        }

        [Fact]
        public void Ribbon_ChoosesItsXmlAndAnswersCallbacks()
        {
            // Startup opened the database, so the card ribbons are given (from the embedded XML files); the explorer's
            // was loaded at start
            Assert.Contains("ralsalio_autosetting", Ribbon.ControlIds(OutlookRibbon.ExplorerRibbonId));
            Assert.Contains("forwardRalsalioCard", Ribbon.Load(OutlookRibbon.ContactRibbonId));
            Assert.Contains("signature10", Ribbon.Load(OutlookRibbon.MailComposeRibbonId));
            Assert.Null(Ribbon.Load(OutlookRibbon.MailReadRibbonId));
            Assert.NotNull(Ribbon.GetImage("RalsalioPlus"));

            // a card signature (its files folder holds a card file) is offered in the compose ribbon's menu...
            File.WriteAllText(Path.Combine(Fixture.Signatures, "Work [Ralsalio].htm"), "<html><body>Ann</body></html>");
            Directory.CreateDirectory(Path.Combine(Fixture.Signatures, "Work [Ralsalio]_files"));
            File.WriteAllText(Path.Combine(Fixture.Signatures, "Work [Ralsalio]_files", "Ann 1_1." + Env.FileExtension), "{}");
            File.WriteAllText(Path.Combine(Fixture.Signatures, "Plain [Ralsalio].htm"), "<html></html>");
            Assert.Equal("Work", Ribbon.GetLabel("signature1"));
            Assert.True(Ribbon.IsVisible("signature1"));
            Assert.False(Ribbon.IsVisible("signature2"));

            // and clicked in a new mail, the signature goes into its body with its card attached
            var mail = (Outlook.MailItem)Fixture.Host.Application.CreateItem(Outlook.OlItemType.olMailItem);
            mail.Display(false);
            Ribbon.Click("signature1");
            Assert.Contains("Ann", mail.HTMLBody);
            Assert.Equal("Ann 1_1." + Env.FileExtension, mail.Attachments.Cast<Outlook.Attachment>().Single().FileName);
        }

        /// <summary>The callbacks Office calls for each ribbon XML attribute: return type, then parameter types.</summary>
        private static readonly Dictionary<string, Type[]> Callbacks = new Dictionary<string, Type[]>
        {
            { "onLoad", new[] { typeof(void), typeof(IRibbonUI) } },
            { "onAction", new[] { typeof(void), typeof(IRibbonControl) } },
            { "onChange", new[] { typeof(void), typeof(IRibbonControl), typeof(string) } },
            { "getVisible", new[] { typeof(bool), typeof(IRibbonControl) } },
            { "getEnabled", new[] { typeof(bool), typeof(IRibbonControl) } },
            { "getPressed", new[] { typeof(bool), typeof(IRibbonControl) } },
            { "getLabel", new[] { typeof(string), typeof(IRibbonControl) } },
            { "getText", new[] { typeof(string), typeof(IRibbonControl) } },
            { "getImage", new[] { typeof(System.Drawing.Image), typeof(IRibbonControl) } },
        };

        [Fact]
        public void RibbonXml_NamesOnlyCallbacksTheRibbonHasAndHoldsTheIdsItTests()
        {
            var assembly = typeof(Ralsalio.Outlook.Ribbon).Assembly;
            var resources = assembly.GetManifestResourceNames().Where(n => n.Contains(".RibbonXML.")).ToList();
            Assert.Equal(4, resources.Count);

            var ids = new List<string>();
            var faults = new List<string>();
            foreach (var resource in resources)
            {
                XDocument xml;
                using (var stream = assembly.GetManifestResourceStream(resource)) { xml = XDocument.Load(stream); }
                foreach (var element in xml.Descendants())
                {
                    ids.Add((string)element.Attribute("id"));
                    foreach (var attribute in element.Attributes().Where(a => Callbacks.ContainsKey(a.Name.LocalName)))
                    {
                        // a toggle button's onAction also gets its pressed state
                        var signature = element.Name.LocalName == "toggleButton" && attribute.Name.LocalName == "onAction"
                            ? new[] { typeof(void), typeof(IRibbonControl), typeof(bool) } : Callbacks[attribute.Name.LocalName];
                        var method = typeof(Ralsalio.Outlook.Ribbon).GetMethod(attribute.Value, signature.Skip(1).ToArray());
                        if (method == null || !signature[0].IsAssignableFrom(method.ReturnType)) { faults.Add(resource + ": " + attribute); }
                    }
                }
            }
            Assert.Empty(faults);

            // the control ids Ribbon.GetImage and the signature callbacks look for
            var tested = ("mail_refresh calendar_refresh contacts_refresh tasks_refresh notes_refresh ralsalio_refresh contacts_autosetting ralsalio_autosetting "
                + "customNewMailGroup1_Attachment customTabGroup1_Attachment customNewMailGroup1_OtherAttachment customTabGroup1_OtherAttachment "
                + "tabContacts_RalsalioPlus RalsalioPlus customTaskGroup_RalsalioPlus2 custommenu_RalsalioSignature customTabGroup4_RalsalioWebsite "
                + "ralsaliowebsite ralsaliowebsite2 RalsalioBusinessDirectory searchRalsalio searchRalsalio2").Split(' ')
                .Concat(Enumerable.Range(1, 10).Select(i => "signature" + i));
            Assert.Empty(tested.Except(ids));
        }

        /// <summary>
        /// The scans fire when the add-in starts: each lists its Outlook folders and keeps the list for its next run (both are
        /// stateful jobs), then releases the folder and store with Marshal.FinalReleaseComObject, which throws for a stand-in
        /// object. The next run takes the first folder of the kept list and stops at the release made on the way to it, before
        /// the folder's items (contacts; mails and their card attachments) are read.
        /// </summary>
        [Theory]
        [InlineData("ScanContacts", "Contacts")]
        [InlineData("ScanAttachments", "Inbox")]
        public void ScanJobs_ListTheirFoldersThenStopAtTheFirstComRelease(string Job, string Folder)
        {
            Func<JobDataMap> data = () => Scheduler().GetJobDetail(Job, "Scan").JobDataMap;
            Assert.True(TestEnv.WaitFor(() => data()["Folders"] != null), "the start run listed no folders");

            ThisAddIn.Scheduler.QueueJob(Job, "Scan", "Test-" + Job, "Scan", new Dictionary<string, object>());
            Assert.True(TestEnv.WaitFor(() => data()["Items"] != null), "the next run did not take up the folder list");

            var folders = (List<string>)data()["Folders"];
            Assert.Contains(folders, f => f.EndsWith("\\" + Folder));
            Assert.DoesNotContain(folders, f => f.EndsWith("\\Deleted Items"));
            Assert.Equal(folders[0], data()["CurrentFolder"]);
            Assert.Empty((System.Collections.IList)data()["Items"]);
            Assert.IsType<ArgumentException>(data()["LastException"]);
        }

        [Fact]
        public void OutlookJobs_DeleteImagesRunsAsScanAttachmentsQueuesIt()
        {
            // the job file is loaded whole, every job-type resolved (SynchroniseTagsAndTasks runs on its trigger, its body is empty)
            Assert.True(Scheduler().GetJobDetail("SynchroniseTagsAndTasks", "Synchronise").Stateful);

            ThisAddIn.Scheduler.QueueJob("DeleteImages", "Scan", "DeleteImages-Attachments-Trigger", "Scan", new Dictionary<string, object>
            {
                { "ImagesFolder", Env.ImagesFolder },
                { "AddedAttachments", new List<Ralsalio.Actions.Items.Attachment>() },
                { "DeletedAttachments", new List<Ralsalio.Actions.Items.Attachment>() }
            });
            Assert.True(TestEnv.WaitFor(() => Equals(Scheduler().GetJobDetail("DeleteImages", "Scan").JobDataMap["Errors"], false)), "DeleteImages did not run cleanly");
        }

        [Fact]
        public void SynchroniseSettings_AppliesTheIntervalChosenInTheRibbon()
        {
            // an interval the schedule does not have yet
            var minutes = ((SimpleTrigger)Scheduler().GetTrigger("SynchroniseCardsSchedule", "Synchronise")).RepeatInterval.TotalMinutes == 5 ? 30 : 5;
            var text = string.Format("Every {0} minutes", minutes);
            Ribbon.Change("ralsalio_interval", text);
            Assert.Equal(text, Ribbon.GetText("contacts_interval"));
            Assert.Contains("*", Ribbon.Invalidated);

            ThisAddIn.Scheduler.QueueJob("SynchroniseSettings", "Synchronise", "Test-Settings", "Synchronise", new Dictionary<string, object>());
            Assert.True(TestEnv.WaitFor(() => ((SimpleTrigger)Scheduler().GetTrigger("SynchroniseCardsSchedule", "Synchronise")).RepeatInterval == TimeSpan.FromMinutes(minutes)),
                "the synchronisation schedule did not take the new interval");
        }

        [Fact]
        public void SynchroniseCards_AddsTheCardAsAContactWhenAutomatic()
        {
            Ribbon.Toggle("ralsalio_autosetting", true);
            Assert.True(Ribbon.IsPressed("contacts_autosetting"));

            ThisAddIn.Scheduler.QueueJob("SynchroniseCards", "Synchronise", "Test-Cards", "Synchronise", new Dictionary<string, object>());
            Outlook.ContactItem contact = null;
            Assert.True(TestEnv.WaitFor(() =>
            {
                var folder = Fixture.Host.Contacts.Folders.Cast<Outlook.Folder>().FirstOrDefault(f => f.Name == Product.Ralsalio + " Contacts");
                contact = folder == null ? null : folder.Items.OfType<Outlook.ContactItem>().FirstOrDefault(c => c.UserProperties.Find("ShortCode") != null && Equals(c.UserProperties.Find("ShortCode").Value, "OL01"));
                return contact != null;
            }), "no card contact was made");

            Assert.Equal("IPM.Contact.Ralsalio.BusinessCard", contact.MessageClass);
            Assert.Equal("Outlook Widgets", contact.CompanyName);
            Assert.Equal("OL01-1", contact.UserProperties.Find("Card Num").Value);
        }
    }
}

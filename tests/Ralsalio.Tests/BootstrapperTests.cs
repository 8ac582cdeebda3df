/*
 * Exercises the installer UI's rule code without a running engine. A bare host is created by
 * reflection and an ApplicationModel is built over it; rows are added to that model's Actions, and
 * a package-complete callback is then pushed through the host by reflection so the test can check
 * the rows' states and messages. Other tests parse bundle data with Package.Bloom and map the
 * model's four flags to the exit code the entry returns.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using Ralsalio.Bootstrapper;
using Xunit;
using Action = Ralsalio.Bootstrapper.Action;
using ActionState = Ralsalio.Bootstrapper.ActionState;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The installer UI's rules that run without the Burn engine and without WPF: the rows' verb
    /// forms, the packages read from the bundle's application data, the rows' failure messages
    /// and the exit code the entry hands the engine.
    /// </summary>
    public class BootstrapperTests
    {
        /// <summary>
        /// The tests reference 005 only, not BootstrapperCore, so the engine's types are reached
        /// through the entry class: a host without an engine, and the callback Burn raises when a
        /// package has run.
        /// </summary>
        private static object NewHost()
        {
            return Activator.CreateInstance(typeof(CustomApplication));
        }

        private static ApplicationModel NewModel(object Host)
        {
            // The second constructor argument is passed as null; only the host matters to these
            // tests.
            return (ApplicationModel) Activator.CreateInstance(typeof(ApplicationModel), Host, null);
        }

        private static void Complete(object Host, string PackageId, int Status)
        {
            // The engine's event-args and enum types live in the assembly of CustomApplication's
            // base class, which the tests can only reach this way.
            Assembly Core = typeof(CustomApplication).BaseType.Assembly;
            // The ApplyRestart argument is built with Enum.ToObject from its underlying zero
            // because the enum type cannot be named at compile time.
            object Args = Activator.CreateInstance(Core.GetType("Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecutePackageCompleteEventArgs"),
                                                   PackageId, Status, Enum.ToObject(Core.GetType("Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyRestart"), 0), 0);
            // Invokes the protected override as Burn would after a package runs, so the model's
            // rows react exactly as in a live install.
            typeof(CustomApplication).GetMethod("OnExecutePackageComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Host, new[] { Args });
        }

        /// <summary>
        /// "[tense]" is replaced by a verb form chosen from both type and state: StandBy gives
        /// "Initialise", InProgress gives "Downloading", Success gives "Uninstalled", and Fail
        /// turns Initialise into the noun "Initialisation".
        /// </summary>
        [Theory]
        [InlineData(ActionType.Initialise, ActionState.StandBy, "[tense]", "Initialise")]
        [InlineData(ActionType.Download, ActionState.InProgress, "[tense] Plus", "Downloading Plus")]
        [InlineData(ActionType.Uninstall, ActionState.Success, "[tense] Plus", "Uninstalled Plus")]
        [InlineData(ActionType.Initialise, ActionState.Fail, "[tense] exited with error: -1", "Initialisation exited with error: -1")]
        public void ActionMessage_TenseFollowsTypeAndState(ActionType Type, ActionState State, string Message, string Shown)
        {
            Action Row = new Action(Type, Message, null);
            // The state is set after construction; Message is read back afterwards, so the text
            // follows the current state.
            Row.ActionState = State;

            Assert.Equal(Shown, Row.Message);
        }

        [Fact]
        public void Bloom_ReadsPackageAndPayloadProperties()
        {
            // Netfx40Redist has two payloads, so its size is their sum, 300 + 200 = 500, returned
            // as a string; its URL comes from the one payload that carries DownloadUrl.
            XDocument Data = XDocument.Parse(
                "<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>" +
                "<WixPackageProperties Package='Netfx40Redist' DisplayName='.NET Framework' Compressed='no' />" +
                "<WixPackageProperties Package='PlusMsi' DisplayName='Plus' Compressed='yes' />" +
                "<WixPayloadProperties Payload='a' Package='Netfx40Redist' Size='300' DownloadUrl='http://localhost/netfx.exe' />" +
                "<WixPayloadProperties Payload='b' Package='Netfx40Redist' Size='200' />" +
                "<WixPayloadProperties Payload='c' Package='PlusMsi' Size='7' />" +
                "</BootstrapperApplicationData>");

            Package Netfx = Package.Bloom(Data, "Netfx40Redist");
            Assert.Equal(".NET Framework", Netfx.DisplayName);
            Assert.False(Netfx.Compressed);
            Assert.Equal("http://localhost/netfx.exe", Netfx.PayloadDownloadUrl);
            Assert.Equal("500", Netfx.PayloadDownloadSize);

            Package Plus = Package.Bloom(Data, "PlusMsi");
            Assert.True(Plus.Compressed);
            Assert.Null(Plus.PayloadDownloadUrl);

            // A package missing from the data still blooms: its id stands in as the display name
            // and its size is "0".
            Package Unlisted = Package.Bloom(Data, "Other");
            Assert.Equal("Other", Unlisted.DisplayName);
            Assert.Equal("0", Unlisted.PayloadDownloadSize);
        }

        /// <summary>
        /// Each completion is matched to its row by PackageId; the Install row names its package
        /// ("Plus install …"), while the Finalise row uses the noun "Finalisation" without the
        /// name.
        /// </summary>
        [Fact]
        public void ExecutePackageComplete_FailedRows_TellTheStatus()
        {
            object Host = NewHost();
            ApplicationModel Model = NewModel(Host);
            Action Install = new Action(ActionType.Install, "[tense] Plus", new Package { PackageId = "PlusMsi", DisplayName = "Plus" }) { ActionState = ActionState.InProgress };
            Action Finalise = new Action(ActionType.Finalise, "[tense]", new Package { PackageId = "{prior}", DisplayName = "Prior installation" }) { ActionState = ActionState.InProgress };
            Model.Actions.Add(Install);
            Model.Actions.Add(Finalise);

            Complete(Host, "PlusMsi", -5);
            Complete(Host, "{prior}", -7);

            Assert.Equal(ActionState.Fail, Install.ActionState);
            Assert.Equal("Plus install exited with error: -5", Install.Message);
            Assert.Equal(ActionState.Fail, Finalise.ActionState);
            Assert.Equal("Finalisation exited with error: -7", Finalise.Message);
        }

        /// <summary>
        /// Rows show precedence: cancel gives 1602 even when finished, an unfinished run also gives
        /// 1602, and an error gives 1603 even with a restart pending; only a clean finish with a
        /// restart pending gives 3010.
        /// </summary>
        [Theory]
        [InlineData(false, false, true, false, 0)]
        [InlineData(false, false, true, true, 3010)]
        [InlineData(true, false, true, false, 1602)]
        [InlineData(false, false, false, false, 1602)]
        [InlineData(false, true, true, true, 1603)]
        public void ExitCode_TellsSuccessCancelRestartAndFailureApart(bool Cancelled, bool Error, bool Finished, bool RestartRequired, int Code)
        {
            ApplicationModel Model = NewModel(NewHost());
            Model.Cancelled = Cancelled;
            Model.Error = Error;
            Model.Finished = Finished;
            Model.RestartRequired = RestartRequired;

            // ExitCode is reached by reflection as a static method (null target) that takes the
            // model.
            Assert.Equal(Code, (int) typeof(CustomApplication).GetMethod("ExitCode").Invoke(null, new object[] { Model }));
        }
    }
}

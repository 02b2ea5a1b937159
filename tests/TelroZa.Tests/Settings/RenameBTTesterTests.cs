using System;
using System.Linq;
using Autofac;
using TelroZa.Core.Enums;
using TelroZa.Core.ViewModels;
using TelroZa.Devices.BtModule;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class RenameBTTesterTests
    {
        /// <summary>
        /// The paired testers are listed (the phone is not a BM device); the X010 on lane 3 is
        /// given lane 5: its module gets the escape, its new name and the serial settings of an
        /// X010, and the rename is reported done.
        /// </summary>
        [Fact]
        public void APairedTesterRenamedToAnotherLaneGetsItsNewNameOverTheLink()
        {
            using (var module = new BtModule(new string[0]))
            using (var app = new AppHarness($"BM X010-03=127.0.0.1:{module.Start()};Phone=127.0.0.1:9"))
            {
                // Resolved with the settings page's navigation parameter, as the view factory does.
                var page = app.Resolve<ILifetimeScope>().Resolve<IRenameBTTesterViewModel>(new TypedParameter(typeof(NavigationParameter), new NavigationParameter(WindowType.Dialog)));
                var rename = (RenameBTTesterViewModel)page;
                page.OnAppearing();
                Assert.True(app.Until(() => rename.DeviceList.Count > 0));
                Assert.Equal(new[] { "BM X010-03" }, rename.DeviceList.Select(d => d.DisplayName));

                page.CurrentBluetoothDevice = rename.DeviceList[0];
                Assert.Equal("X010", page.SelectedDevice.Code);
                Assert.Equal("03", page.SelectedLane);
                rename.SelectedLane = "05";
                page.RenameCommand.Execute(null);

                Assert.True(app.Until(() => page.Renaming, 1000));
                Assert.True(app.Until(() => !page.Renaming, 20000));
                Assert.True(page.RenameResult);
                string[] sent = module.Received.ToArray();
                Assert.Equal(22, sent.Length);
                Assert.Equal("///", sent[0]);
                Assert.Equal("AT*AGLN=\"BM X010-05\",1", sent[1]);
                Assert.Contains("AT*AGDM=3,1", sent);
                Assert.Contains("AT*AGFP=\"0\",1", sent);
                Assert.Equal(Array.IndexOf(sent, "AT*AMLP=0,0,1") - 1, Array.IndexOf(sent, "AT*AMRS=5,1,1,1,2,1"));
                Assert.Equal("AT*AMWS=0,0,0,0,0,1", sent[21]);
            }
        }
    }
}

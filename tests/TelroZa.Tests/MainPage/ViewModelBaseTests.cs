/*
 * Exercises ViewModelBase through an OverviewResultsViewModel resolved from an Autofac container
 * that holds the core module and a recording navigation service. It also covers shared helpers:
 * change tracking, SQLite mapping, the thread-pool timer, ComponentUpdateList, RelayCommand<T>,
 * InvertableBool and AsyncLock. xUnit builds the class once per test, so each test gets a fresh
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using Xunit;

namespace TelroZa.Tests.MainPage
{
    /// <summary>
    /// The base every screen shares, through a view model the container builds.
    /// </summary>
    public class ViewModelBaseTests
    {
        private readonly RecordingNavigation navigation = new RecordingNavigation();
        private readonly IContainer container;

        public ViewModelBaseTests()
        {
            // The navigation instance is registered after the module, so INavigationService
            // resolves to the recorder, because the last registration wins.
            container = TestLocator.Set(builder =>
            {
                builder.RegisterModule<AutofacCoreModule>();
                builder.RegisterInstance(navigation).As<INavigationService>();
            });
        }

        [Fact]
        public async Task CloseActionGoesBackOnePageUnlessTheScreenSetsItsOwn()
        {
            var overview = container.Resolve<IOverviewResultsViewModel>();

            // When the screen sets no close action of its own, the default goes back exactly once.
            await overview.CloseAction();

            Assert.Equal(1, navigation.GoBackCount);
        }

        [Fact]
        public void TheTitleComesFromGetPageTitleUntilACaptionIsSet()
        {
            var overview = (OverviewResultsViewModel)container.Resolve<IOverviewResultsViewModel>();
            var raised = new List<string>();
            overview.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // PageTitle holds the untranslated key, and FullPageTitle holds its translation.
            Assert.Equal("_Overview", overview.PageTitle);
            Assert.Equal(LanguageManager.Translate("_Overview"), overview.FullPageTitle);

            // A set caption takes precedence over the title from GetPageTitle and marks the page
            // as a popup.
            overview.SetPageCaption("_Settings", isPopup: true);

            Assert.Equal("_Settings", overview.PageTitle);
            Assert.Equal(LanguageManager.Translate("_Settings"), overview.FullPageTitle);
            Assert.True(overview.IsPopup);
            Assert.Contains(nameof(ViewModelBase.FullPageTitle), raised);
        }

        [Fact]
        public void ChangeTrackingFollowsPropertyChangesUntilAccepted()
        {
            var fault = new TelroZa.Core.Models.VisualInspectionFault();
            // Accepting changes first gives a clean start, whatever the constructor left marked.
            fault.AcceptChanges();
            Assert.False(fault.IsChanged);

            fault.Comments = "Rust on the left sill";
            Assert.True(fault.IsChanged);

            fault.AcceptChanges();
            Assert.False(fault.IsChanged);
        }

        [Fact]
        public void StoredVisualInspectionElementsMapNoPropertyOfTheBase()
        {
            var mapping = new SQLite.TableMapping(typeof(TelroZa.Core.Models.VisualInspectionFault));
            var baseProperties = typeof(ViewModelBase).GetProperties().Select(p => p.Name).ToList();

            // The column name COMMENTS comes from the model's mapping rather than from the
            // property name.
            Assert.Contains(mapping.Columns, c => c.Name == "COMMENTS");
            // No public property inherited from ViewModelBase may become a column.
            Assert.DoesNotContain(mapping.Columns, c => baseProperties.Contains(c.PropertyName));
        }

        [Fact]
        public async Task ThreadPoolTimerCallsBackWhileEnabled()
        {
            var ticks = 0;
            var timer = new ThreadPoolTimerWrapper(state => Interlocked.Increment(ref ticks), TimeSpan.FromMilliseconds(20));
            Assert.False(timer.Enabled);

            timer.Start();
            // At a 20 ms period, two hundred milliseconds allow about ten ticks; the test only
            // asserts that there was more than zero.
            await Task.Delay(200);
            timer.Stop();

            Assert.False(timer.Enabled);
            Assert.True(ticks > 0);
            var afterStop = ticks;
            // A further 100 ms with no new ticks shows that Stop halts the callbacks.
            await Task.Delay(100);
            Assert.Equal(afterStop, ticks);
        }

        [Fact]
        public void ComponentUpdateListKeepsOneMarkedEntryPerName()
        {
            var list = new ComponentUpdateList();

            list.NeedsUpdate("Speed");
            list.NeedsUpdate("Speed");
            list.NeedsUpdate("Force");

            // A repeated name adds no second entry, and the order follows the first call for each
            // name.
            Assert.Equal(new[] { "Speed", "Force" }, list.Select(c => c.Name));
            Assert.All(list, c => Assert.True(c.NeedsUpdate));
        }

        [Fact]
        public void SuccessAndExceptionAreHandedToTheSubscribers()
        {
            var overview = (OverviewResultsViewModel)container.Resolve<IOverviewResultsViewModel>();
            var succeeded = false;
            Exception received = null;
            overview.OnSucces = () => succeeded = true;
            overview.OnException = (sender, e) => received = e;
            var error = new InvalidOperationException("x");

            overview.DoOnSucces();
            overview.DoOnException(error);

            Assert.True(succeeded);
            Assert.Same(error, received);
        }

        [Fact]
        public void RelayCommandOfTPassesItsParameterAndIsARelayCommand()
        {
            string received = null;
            // RelayCommand<string> is assigned to the non-generic RelayCommand and used through
            // it.
            RelayCommand command = new RelayCommand<string>(p => received = p, p => p != "no");

            // The predicate rejects "no", so CanExecute is false for it.
            Assert.False(command.CanExecute("no"));
            command.Execute("yes");

            Assert.Equal("yes", received);
        }

        [Fact]
        public void InvertableBoolOffersItsNegation()
        {
            InvertableBool running = true;

            Assert.True(running);
            Assert.False(running.Invert);
        }

        [Fact]
        public async Task AsyncLockLetsOneHolderInAtATime()
        {
            var asyncLock = new AsyncLock();
            var first = await asyncLock.LockAsync();
            // The second request is not awaited, so it stays pending while the first holder keeps
            // the lock.
            var second = asyncLock.LockAsync();

            await Task.Delay(50);
            Assert.False(second.IsCompleted);

            // Disposing the first releaser frees the lock for the pending request.
            first.Dispose();
            // The using block disposes the second releaser, which leaves the lock free.
            using (await second)
            {
            }
        }
    }
}

/*
 * Runs the main window's startup checks and its changelog scroller. window_Loaded checks for a
 * launcher update and then runs trust_check, which retries hash checks, reports mismatches and
 * offers updates before calling done_checking. window_ContentRendered asks for a download endpoint
 * when none is saved and otherwise also calls done_checking, which sets finishedLoading and shows
 * the install or run controls. The scroller keeps one focused ellipse per changelog position in
 * the static focusedEllipse, maps it to a scroll offset, and uses the animating flag and the
 * changing lock to keep wheel, click and drag animations from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Path = System.IO.Path;

namespace WreckMPLauncher {
    public partial class MainLauncher : Window {
        private async void window_ContentRendered(object sender, EventArgs e) {
            DrawingColor.Background = new SolidColorBrush(Color.FromRgb(34, 34, 34));

            // -1 means no endpoint is chosen yet. The popup has no buttons; a true result opens
            // the endpoint selector and anything else shuts the application down, so done_checking
            // is not reached from here in that case.
            if (LauncherConfig.EndpointIndex == -1) {
                var result = await Popup.Show(new TextBlock {
                    Text = "Please select the download endpoint you're closest to:"
                }, PopupButton.None);
                if (result)
                    EndpointSelector.BeginStoryboard((Storyboard)Application.Current.Resources["dropDown"]);
                else
                    Application.Current.Shutdown();
            } else {
                done_checking();
            }
        }

        private async void done_checking() {
            // The report dialog is awaited, so the reveal below waits until it closes.
            if (LauncherConfig.ShowGameReportWindow && ModlistProvider.needsReporting) {
                await new ModlistProvider().ShowGameReportDialog();
            }

            // window_Loaded reads this flag to skip trust_check once loading has finished.
            finishedLoading = true;

            DrawingColor.BeginStoryboard((Storyboard)Application.Current.Resources["backswipe"]);
            Launcher.BeginStoryboard((Storyboard)Application.Current.Resources["show"]);

            if (UpdatePackageChecker.Installer.installedVersion != "0.0.0.0") {
                installBtn.Visibility = Visibility.Hidden;
                runGameBtnGroup.Visibility = Visibility.Visible;

                if (UpdatePackageChecker.VanillaInstalled) {
                    VanillaNotice.Visibility = Visibility.Visible;
                    runGameBtn.IsEnabled = false;
                    withForceUpdate.IsEnabled = false;
                    WreckMPNotice.Visibility = Visibility.Hidden;
                }
                withForceUpdateLabel.Content = UpdatePackageChecker.Installer.isDeveloper ? "Update to latest prerelease" : "Update to latest stable";
                // A version different from the last one that ran scrolls the changelog to the top.
                if (LauncherConfig.LastRanVersion != UpdatePackageChecker.Installer.installedVersion) {
                    ScrollToTop();
                }
            } else {
                installBtn.Visibility = Visibility.Visible;
                runGameBtnGroup.Visibility = Visibility.Hidden;
            }

            if (UpdatePackageChecker.IsOnline && UpdatePackageChecker.Installer.isInstalled && UpdatePackageChecker.NewVersion && !string.IsNullOrEmpty(UpdatePackageChecker.manifest?.RequiredMarathonVersion) && Util.CompareVersions(Versioning.MarathonVersion, new Version(UpdatePackageChecker.manifest.RequiredMarathonVersion)) < 0 && UpdatePackageChecker.manifest?.RequiredMarathonVersion != "0.0.0.0") {
                Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun("The version of Marathon mod being used is out of date, please update it for a more stable experience."))
                    }
                }, PopupButton.Ok, PopupIcon.Warning, true);
            }

            if (UpdatePackageChecker.IsOnline && PackageDownload.needMismatchRestart) {
                Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun($"The following file(s) were updated: {string.Join(", ", PackageDownload.needMismatchNames)}.\nPlease " +
                        $"completely restart Lethal Company and rejoin to avoid corruption or other issues."))
                    }
                }, PopupButton.Ok, PopupIcon.Warning, true);
            }
        }

        private async void window_Loaded(object sender, EventArgs e) {
            Alert.Visibility = Visibility.Visible;
            Alert.Text = "Looking for updates...";
            TitleText.Opacity = 0;
            TitleIcon.Opacity = 0;

            try {
                await CheckIfLauncherUpdated();
                // If done_checking has already run, for example from window_ContentRendered while
                // this await was pending, trust_check is skipped.
                if (finishedLoading)
                    return;

                await trust_check();
            } catch (Exception ex) {
                Trace.TraceError(ex.ToString());
                await Popup.Show(new TextBlock {
                    Inlines = {
                        new Run("An error ocurred while checking for the latest version. "), new Run("Please try again later or visit the "), Util.CreateHyperlink("WreckMP Discord server", "https://discord.gg/example"),
                        new Run(" for further support" + (ViewLogs.Visibility == Visibility.Visible ? ", attaching your logs if relevant." : "."))
                    } }, PopupButton.Ok, PopupIcon.Error, true);
                Application.Current.Shutdown();
            }
        }

        private async Task trust_check() {
            bool atleast_one_mismatch = false;
            int attempts = 0;
            List<string>? vnames = null;
            List<string>? mnames = null;

            // At most two hash checks run, each after 100 ms, and only while no new package
            // version is known. A mismatch result records the failing file name when one is given
            // and tries again; any other result ends the loop. Example: Mismatch and then
            // VanillaModified leave atleast_one_mismatch true and one name in vnames.
            while (!UpdatePackageChecker.NewVersion && attempts < 2) {
                await Task.Delay(100);
                var result = await UpdatePackageChecker.CheckHashes();
                if (result == UpdateCheckResult.Mismatch) {
                    atleast_one_mismatch = true;
                } else if (result == UpdateCheckResult.VanillaModified) {
                    if (vnames == null)
                        vnames = new List<string>();
                    vnames.Add(Path.GetFileName(UpdatePackageChecker.vanillaFailedFile!));
                    atleast_one_mismatch = true;
                } else if (result == UpdateCheckResult.ModdedModified) {
                    if (mnames == null)
                        mnames = new List<string>();
                    mnames.Add(Path.GetFileName(UpdatePackageChecker.moddedFailedFile!));
                    atleast_one_mismatch = true;
                } else
                    break;

                attempts++;
            }

            // Mismatch popups are skipped when a new version exists. They are not awaited, so the
            // update prompt below may follow at once.
            if (!UpdatePackageChecker.NewVersion) {
                if (atleast_one_mismatch) {
                    Trace.WriteLine("Possible mismatches found");
                    if (vnames != null) {
                        Popup.Show(new TextBlock {
                            Inlines = {
                                new Run("A mismatch was detected for the following vanilla file(s): " +
                                string.Join(", ", vnames) + ". Please verify your game files and update WreckMP again.")
                            } }, PopupButton.Ok, PopupIcon.Warning);
                    }
                    if (mnames != null) {
                        Popup.Show(new TextBlock {
                            Inlines = {
                                new Span(Util.CreateRun("A mismatch was detected for the following modded file(s): " +
                                string.Join(", ", mnames) + ". Please perform the following steps:" +
                                "\n1. Completely close your game and delete BepInEx\\cache and Wreckfest_x64_DedicatedServer_Data\\Managed" +
                                "\n2. Empty %AppData%\\Wreckfest Multiplayer Mod\\downloads" +
                                "\n3. If the issue persists, verify your game files"))
                            } }, PopupButton.Ok, PopupIcon.Warning);
                    }
                }
            }

            // A launcher update comes before a package update. Accepting starts
            // WreckMPInstaller.exe from the working directory and shuts down; cancelling falls
            // through to done_checking.
            if (!UpdatePackageChecker.newLauncherVersion.Equals(launcherVersion) && !UpdatePackageChecker.SkipLauncherUpdate) {
                Trace.WriteLine($"Launcher {UpdatePackageChecker.newLauncherVersion} update available");
                var result = await Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun("A new version of WreckMPLauncher is available (v" + UpdatePackageChecker.newLauncherVersion + "). Do you wish to proceed with the download?"))
                    }} , PopupButton.YesCancel);
                if (result) {
                    Process process = new Process();
                    process.StartInfo.FileName = "WreckMPInstaller.exe";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    Application.Current.Shutdown();
                    return;
                }
            } else if (UpdatePackageChecker.NewVersion) {
                Trace.WriteLine($"App update available {UpdatePackageChecker.packageName} {UpdatePackageChecker.packageHash}");
                var result = await Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun("A new version of WreckMP is available (v" + UpdatePackageChecker.packageName + "). Please download it from the WreckMP Discord."))
                    }
                }, PopupButton.Ok);
                // A new package version returns here, so done_checking is not called on this path.
                return;
            } else
                Trace.WriteLine("App up to date!");

            done_checking();
        }

        private void window_Closed(object sender, EventArgs e) {
            // Closing this window ends the whole application.
            Application.Current.Shutdown();
        }

        private async void Verify_button_click(object sender, System.Windows.RoutedEventArgs e) {
            Alert.Text = "Verifying...";
            // update_process_forced stays 1 through the uninstall, the BepInEx download and the
            // hash check, and both flags are reset afterwards whatever the result.
            MainWindow.Instance.update_process_forced = 1;

            UpdatePackageChecker.Installer.Uninstall();
            await PackageDownload.DownloadBepInEx();

            // Only Mismatch counts as a failure; every other result reports success and scrolls
            // the notes to the top.
            var result = await UpdatePackageChecker.InternalCheckHashes();
            if (result == UpdateCheckResult.Mismatch) {
                Trace.WriteLine("Verification fail");
                Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun("A file mismatch was detected. Please try again later. If the issue persists, please verify your game through Steam."))
                    }
                });
            } else {
                Popup.Show(new TextBlock {
                    Inlines = {
                        new Span(Util.CreateRun("Installation verification complete."))
                    }
                });
                updateNotesScroller.ScrollToVerticalOffset(0);
            }
            MainWindow.Instance.update_process_completed = 1;
            MainWindow.Instance.update_process_forced = 0;
            MOTD.Text = "";
            MOTD.Inlines.Clear();
            MOTD.Visibility = Visibility.Hidden;
        }

        private async void withForceUpdate_Click(object sender, RoutedEventArgs e) {
            // Availability is read before the manual update runs, so up holds the state at the
            // click. "Up to date!" shows only when the update call returns true and nothing was
            // available, and MOTD is written only if hidden.
            bool up = UpdatePackageChecker.InternalIsUpdateAvailable();
            if (await UpdatePackageChecker.Installer.TriggerManualUpdatePackage()) {
                if (!up) {
                    Alert.Text = "Up to date!";
                    if (MOTD.Visibility == Visibility.Hidden) {
                        MOTD.Visibility = Visibility.Visible;
                        MOTD.Text = "✔ Up to date!";
                    }
                }
            }
        }

        private void EndpointButton_Click(object sender, RoutedEventArgs e) {
            EndpointSelector.BeginStoryboard((Storyboard)Application.Current.Resources["dropDown"]);
        }

        private async void PingEndpoints_Click(object sender, RoutedEventArgs e) {
            EndpointSelector.BeginStoryboard((Storyboard)Application.Current.Resources["dropDown"]);

            // A nonzero finish_count means downloads have made progress on the current endpoint.
            // Confirming sets needCancelDownload and polls every millisecond until downloading and
            // needCancelDownload are both false; cancelling keeps the current list.
            if (Endpoint.finish_count > 0) {
                var result = await Popup.Show(new TextBlock {
                    Text = "Selecting a different endpoint will reset your progress off the current endpoint. Stop now?"
                }, PopupButton.YesCancel);
                if (result) {
                    PackageDownload.needCancelDownload = true;
                    while (PackageDownload.downloading || PackageDownload.needCancelDownload)
                        await Task.Delay(1);
                } else
                    return;
            }
            EndpointList.Children.Clear();
            Endpoint.PingAllEndpoints();
        }

        /// <summary>
        /// Set while a scroll animation runs. EllipseMouseDown skips scrolling while it is true,
        /// and Changelog_MouseWheel waits for it to clear.
        /// </summary>
        private bool animating = false;

        /// <summary>
        /// Moves toward to in at most 50 equal steps of (from - to) / 50, clamping each offset to
        /// 0..ScrollableHeight, and lasts at least 500 ms because of t1. The delay before step n is
        /// 10 * sqrt(n) ms: 0, 10, about 14, up to 70. Example: from 500 to 0 moves 10 per step and
        /// reaches 0 at step 50. A target such as -1 is clamped and never reached, so all 50 steps
        /// run and the view stops at the edge.
        /// </summary>
        private async Task VscrollAnimation(double to) {
            this.animating = true;
            var t1 = Task.Delay(500);
            ScrollToTopButton.Visibility = Visibility.Visible; ScrollToTopButton.BeginStoryboard((Storyboard)Application.Current.Resources["upscrollshow"]);
            double from = updateNotesScroller.VerticalOffset;
            double currentValue = from;
            double count = 0;
            Trace.WriteLine(to + " " + updateNotesScroller.ScrollableHeight);
            while (Math.Abs(to - currentValue) > 0.5 && count < 50) {
                await Task.Delay((int)((500f / 50) * Math.Sqrt(count)));
                count++;
                currentValue = Math.Clamp(from - ((from - to) / 50) * count, 0, updateNotesScroller.ScrollableHeight);
                Trace.WriteLine(currentValue + " " + ((from - to) / 50) * count);
                Dispatcher.Invoke(() => updateNotesScroller.ScrollToVerticalOffset(currentValue));
            }
            await t1;
            animating = false;
        }

        /// <summary>
        /// Eases toward to with no step limit. Each pass moves 1 - 0.9^(60 * elapsed / 1000) of the
        /// remaining gap, with elapsed counted from the start of the call, so later passes close
        /// more of it: about 47 percent at 100 ms and nearly all at 1000 ms. It stops within 0.5 of
        /// the target.
        /// </summary>
        private async Task VscrollAnimation2(double to) {
            this.animating = true;
            double from = updateNotesScroller.VerticalOffset;
            Stopwatch stopwatch = Stopwatch.StartNew();
            double currentValue = from;
            while (Math.Abs(to - currentValue) > 0.5) {
                await Dispatcher.InvokeAsync(async () => {
                    double deltaTime = stopwatch.ElapsedMilliseconds;
                    double change = (to - currentValue) * (1 - Math.Pow(1 - 0.1, 60 * deltaTime / 1000));
                    currentValue += change;
                    updateNotesScroller.ScrollToVerticalOffset(currentValue);
                    await Task.Delay(1);
                });
            }
            animating = false;
        }

        void ScrollToTop() {
            // Targets -1 when scrolled sideways and 0 otherwise; VscrollAnimation clamps both to
            // the top. The animation is not awaited.
            Dispatcher.Invoke(() => VscrollAnimation(updateNotesScroller.HorizontalOffset > 0 ? -1 : 0).ConfigureAwait(false));
        }

        /// <summary>
        /// Static, so every MainLauncher instance shares the focused marker.
        /// </summary>
        private static Ellipse focusedEllipse;
        async Task EllipseMouseDown(Object sender, MouseButtonEventArgs e) {
            // The scroller's Tag holds one ellipse per changelog position. A hovered ellipse takes
            // focus from the previous one. When nothing is focused yet, the first ellipse checked
            // gets focus, and a hovered one later in the loop can still replace it.
            var ellipses = (Ellipse[])updateNotesScroller.Tag;
            for (int i = 0; i < ellipses.Length; i++) {
                var el = ellipses[i];
                if (el.IsMouseOver && el != focusedEllipse) {
                    focusedEllipse?.BeginStoryboard((Storyboard)Application.Current.Resources["minimize"]);
                    focusedEllipse = el;
                    el.BeginStoryboard((Storyboard)Application.Current.Resources["maximize"]);
                } else if (focusedEllipse == null) {
                    focusedEllipse = el;
                    el.BeginStoryboard((Storyboard)Application.Current.Resources["maximize"], HandoffBehavior.Compose);
                }
            }
            // During another animation the focus still changes but no scroll starts. The offset is
            // the index times the scrollable range over the gaps: extent 2000, viewport 500 and 4
            // ellipses give 500 per index, so index 2 scrolls to 1000.
            if (animating)
                return;
            await VscrollAnimation2(Math.Max(0, updateNotesScroller.ExtentHeight - updateNotesScroller.ViewportHeight) / (ellipses.Length - 1) * Array.IndexOf(ellipses, focusedEllipse));
        }

        bool followingMouse = false;
        void Changelog_MouseDown(Object sender, MouseButtonEventArgs e) {
            // A single click focuses the marker under the pointer and turns on drag following; a
            // double click scrolls to the top instead.
            if (e.ClickCount == 1) {
                followingMouse = true;
                Dispatcher.Invoke(() => EllipseMouseDown(sender, e).ConfigureAwait(false));
                return;
            }
            ScrollToTop();
        }

        void Changelog_MouseUp(Object sender, MouseButtonEventArgs e) {
            followingMouse = false;
            ReleaseMouseCapture();
        }

        int inner_count = 0;
        async void Changelog_MouseMove(Object sender, MouseEventArgs e) {
            // inner_count keeps only one following loop running. followingMouse is copied once, so
            // the loop refocuses until the left button is released even if MouseUp clears the
            // field. The cast gives null for a plain MouseEventArgs, which EllipseMouseDown never
            // reads.
            if (inner_count > 0)
                return;
            inner_count++;
            bool innerFollowingMouse = followingMouse;
            while (innerFollowingMouse && Mouse.LeftButton == MouseButtonState.Pressed) {
                await EllipseMouseDown(sender, e as MouseButtonEventArgs);
                await Task.Delay(1);
            }
            inner_count--;
        }

        long changing = 0x0;
        async void Changelog_MouseWheel(Object sender, MouseWheelEventArgs e) {
            // changing is a lock taken by swapping in 1 and released by swapping back 0, so wheel
            // events run one at a time. Each then waits for a focused marker and for any animation
            // to end.
            while (Interlocked.Exchange(ref changing, 0x1) != 0x0)
                await Task.Delay(1);
            var ellipses = (Ellipse[])updateNotesScroller.Tag;
            while (focusedEllipse == null)
                await Task.Delay(1);
            int index = Array.IndexOf(ellipses, focusedEllipse);
            while (animating) {
                await Task.Delay(1);
            }
            
            // Both timers start before scrolling: the lock is held at least 50 ms, and the refocus
            // below waits at least 500 ms from here.
            var reset = Task.Delay(50);
            var action = Task.Delay(500);
            Validator validator = new Validator();
            this.animating = true;
            // At the first or last marker the view is driven toward one pixel past the edge, which
            // the clamp holds at the edge, and after 100 ms back to it. Otherwise the offset moves
            // by 16 * Delta, 1920 for a notch of 120.
            if ((index == 0 && e.Delta > 0) || (index >= ellipses.Length - 1 && e.Delta < 0)) {
                // bounce
                await VscrollAnimation(e.Delta > 0 ? -1 : updateNotesScroller.ScrollableHeight + 1);
                await Task.Delay(100);
                await VscrollAnimation(index == 0 ? 0 : updateNotesScroller.ScrollableHeight);
                await Task.Delay(50);
            } else {
                await VscrollAnimation(updateNotesScroller.VerticalOffset + 16 * e.Delta);
            }
            await reset;
            Interlocked.Exchange(ref changing, 0x0);
            await action;
            if (validator.Validate()) {
                // Positive Delta focuses the previous marker and negative the next, clamped: index
                // 0 with Delta 120 stays at 0. animating is cleared so EllipseMouseDown scrolls to
                // the new marker, unless the pointer is over another marker.
                int new_index = Math.Clamp(index - (e.Delta > 0 ? 1 : -1), 0, ellipses.Length - 1);
                var newel = ellipses[new_index];
                focusedEllipse.BeginStoryboard((Storyboard)Application.Current.Resources["minimize"]);
                focusedEllipse = newel;
                newel.BeginStoryboard((Storyboard)Application.Current.Resources["maximize"]);

                this.animating = false;
                await EllipseMouseDown(sender, new MouseButtonEventArgs(e.MouseDevice, 0, MouseButton.Left) { RoutedEvent = MouseDownEvent });
            }
        }
    }
}

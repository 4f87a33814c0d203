/*
 * Checks a JSON manifest on the product website for a version newer than the running assembly. On
 * request, it downloads that version's installer, verifies its SHA-512 hash and runs it. A check
 * stores the newer version and its hash in fields that the install step reads later, and sets
 * UpdateIsAvailable only after both were assigned. The install refuses to start unless that status
 * is current. One non-blocking mutex keeps a check and an install from overlapping; a caller that
 * finds it held simply returns. The automated check rides on the event distributor's 60-second
 * bucket.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Recap.Enumerations;
using Recap.Models;
using Recap.Observables;
using Serilog;

namespace Recap.Services
{
    public class ApplicationUpdateService
    {
        private readonly ILogger _log;
        private readonly GlobalCnCObservable _global;
        private readonly EventDistributor _eventDistributor;

        /// <summary>
        /// Unnamed and initially unowned; WaitOne(0) is used as a try-lock, so a check or install
        /// that finds it taken returns at once rather than queuing.
        /// </summary>
        private readonly Mutex _updateMutex = new Mutex(false);
        private readonly TimeSpan _automatedUpdateCheckFrequency = TimeSpan.FromDays(1);
        private readonly TimeSpan _manualUpdateCheckFrequency = TimeSpan.FromHours(4);
        private string _installerVersion;
        private string _installerHash;
        /// <summary>
        /// Starts at construction time, so the first manual check is allowed immediately.
        /// </summary>
        private DateTime _nextManualUpdateCheck = DateTime.Now;
        
        public ApplicationUpdateService(ILogger log, GlobalCnCObservable global, EventDistributor eventDistributor)
        {
            _log = log;
            _global = global;
            _eventDistributor = eventDistributor;

            //Set a method to check for updates once a day
            _eventDistributor.Register("CheckForUpdates", EventDistributorFrequency._60s, AutomatedCheckForUpdates);
        }

        public void CheckForUpdatesNow()
        {
            // Throttles user-triggered checks: after a check at 10:00, a manual request is ignored
            // until 14:00. The check runs on the thread pool so the caller isn't blocked by the
            // network request.
            if (DateTime.Now >= _nextManualUpdateCheck)
            {
                Task.Run(CheckForUpdatesTask);
            }
        }

        public void CheckForUpdatesTask()
        {
            if (!_updateMutex.WaitOne(0))
            {
                return;
            }

            try
            {
                _global.UpdateStatus = UpdateStatusType.CheckingForUpdate;
                // Both deadlines move before the network call, so a failed check still postpones
                // the next automated check by a day and the next manual one by four hours.
                _global.NextUpdateCheck = DateTime.Now + _automatedUpdateCheckFrequency;
                _nextManualUpdateCheck = DateTime.Now + _manualUpdateCheckFrequency;

                bool isAppOutdated = false;
                //See if there is an update available
                try
                {
                    string jsonString = null;
                    using (WebClient client = new WebClient())
                    {
                        jsonString = client.DownloadString($"{Program.WebsiteBaseUrl}Products/Recap/current.json");
                    }

                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        // If the body deserializes to null, reading update.Version throws and the
                        // outer catch reports ManualUpdateRequired.
                        AppUpdate update = JsonConvert.DeserializeObject<AppUpdate>(jsonString);

                        if (Version.TryParse(update.Version, out var updateVersion))
                        {
                            if (updateVersion > Assembly.GetExecutingAssembly().GetName().Version)
                            {
                                isAppOutdated = true;
                                _installerVersion = update.Version;
                                _installerHash = update.Hash;
                            }
                        }
                        else
                        {
                            _log.Warning("Unparsable version ({version}) encountered while checking for updates.", update.Version);
                        }
                    }
                }
                catch (Exception e)
                {
                    _installerHash = _installerVersion = null;
                    _log.Error(e, "Exception while checking for updates.");
                    // A failed check can't tell whether the app is up to date, so it is not said to
                    // be; as after a failed install, the user is left to update by hand.
                    _global.UpdateStatus = UpdateStatusType.ManualUpdateRequired;
                    return;
                }

                // An empty body or an unparsable version also ends here as AppIsUpToDate, since
                // neither sets isAppOutdated.
                _global.UpdateStatus = isAppOutdated ? UpdateStatusType.UpdateIsAvailable : UpdateStatusType.AppIsUpToDate;
            }
            finally
            {
                _updateMutex.ReleaseMutex();
            }
        }

        public void UpdateNow()
        {
            Task.Run(UpdateNowTask);
        }

        public void UpdateNowTask()
        {
            // The status is checked before the mutex is taken, so an install starts only after a
            // check reported a newer version and filled _installerVersion and _installerHash.
            if (_global.UpdateStatus != UpdateStatusType.UpdateIsAvailable ||
                !_updateMutex.WaitOne(0))
            {
                return;
            }

            try
            {
                _global.UpdateStatus = UpdateStatusType.Updating;

                try
                {
                    //Download the new installer
                    using (WebClient client = new WebClient())
                    {
                        // Path.GetTempPath ends with a directory separator, so plain concatenation
                        // gives a valid path. A leftover file of the same version is deleted so
                        // DownloadFile writes a fresh copy.
                        string tempFilename = $"{Path.GetTempPath()}Recap-{_installerVersion}.exe";
                        if (File.Exists(tempFilename))
                        {
                            File.Delete(tempFilename);
                        }

                        try
                        {
                            string remoteUrl = $"{Program.WebsiteBaseUrl}Products/Recap/Recap-{_installerVersion}.exe";
                            client.DownloadFile(remoteUrl, tempFilename);

                            // GetHash yields lowercase hex, and string.Equals is ordinal and
                            // case-sensitive, so the manifest hash must be lowercase hex too. A
                            // null from GetHash fails the comparison and leads to
                            // ManualUpdateRequired.
                            if (_installerHash.Equals(GetHash(tempFilename)))
                            {
                                var process = Process.Start(new ProcessStartInfo(tempFilename));
                                // Blocks this pool thread until the installer exits; the status
                                // becomes AppIsUpToDate whatever the exit code.
                                process.WaitForExit();
                                _global.UpdateStatus = UpdateStatusType.AppIsUpToDate;
                            }
                            else
                            {
                                _log.Error("Error while updating - installer not valid.");
                                _global.UpdateStatus = UpdateStatusType.ManualUpdateRequired;
                            }
                        }
                        finally
                        {
                            // The installer is deleted after a completed install, a hash mismatch
                            // or a failed download alike.
                            if (File.Exists(tempFilename))
                            {
                                File.Delete(tempFilename);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    _log.Error(e, "Error updating application.");
                    _global.UpdateStatus = UpdateStatusType.ManualUpdateRequired;
                }
            }
            finally
            {
                _updateMutex.ReleaseMutex();
            }
        }

        public void AutomatedCheckForUpdates()
        {
            // Called on every 60-second tick of the event distributor, and it runs on the
            // scheduler's thread rather than through Task.Run. The one-day spacing comes from
            // NextUpdateCheck, which each check moves forward.
            if (DateTime.Now >= _global.NextUpdateCheck)
            {
                CheckForUpdatesTask();
            }
        }

        /// <summary>
        /// Returns the file's SHA-512 as 128 lowercase hex characters, two per byte of the 64-byte
        /// hash. It returns null when the name is empty, the file is missing or reading fails.
        /// </summary>
        private string GetHash(string fileName)
        {
            string value = null;

            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    using (FileStream stream = new FileStream(fileName, FileMode.Open))
                    {
                        var sha = new SHA512Managed();
                        var hash = sha.ComputeHash(stream);
                        var sb = new StringBuilder(hash.Length * 2);

                        foreach (var b in hash)
                        {
                            sb.AppendFormat("{0:x2}", b);
                        }

                        value = sb.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Error while hashing update file.");
                value = null;
            }

            return value;
        }
    }
}

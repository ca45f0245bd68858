/*
 * Runs the periodic per-store sync with Amazon and submits flat-file feeds to it. DoWork loads
 * AmazonSettings and pulls LastUpdated back into range. It then calls ProcessOrdersAsync for every
 * store, and also InsertTracksAndSendAmazonServiceAsync when SendTrackNumber is set. It saves the
 * run time as LastUpdated only when every one of those calls reports success. SendData writes feed
 * text to a per-store file under the plugin log folder and submits that file through the shared
 * Amazon connection.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using FikaAmazonAPI;
using FikaAmazonAPI.Utils;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services;

public partial class AmazonProcessingService : IAmazonProcessingService
{
    /// <summary>
    /// Returns true only when both the file write and the feed submission finish without an
    /// exception; any exception is logged and becomes false instead of propagating, so callers must
    /// check the result.
    /// </summary>
    private async Task<bool> SendData(string flatfilesource, Store store, FikaAmazonAPI.Utils.Constants.FeedType feedType)
    {
        var dir = _fileProvider.Combine(_fileProvider.MapPath(PluginLog.Folder), "Processed");
        // One file per store id, so store 3 always writes output_3.txt and each call overwrites
        // that store's previous file.
        var localfilePath = _fileProvider.Combine(dir, $"output_{store.Id}.txt");
        try
        {
            if (!_fileProvider.DirectoryExists(dir))
                _fileProvider.CreateDirectory(dir);
            // The feed is submitted by file path, so the text has to be on disk before
            // SubmitFeedAsync runs.
            await File.WriteAllTextAsync(localfilePath, flatfilesource);
            var submitResult =
                await _amazonConnection.Feed.SubmitFeedAsync(localfilePath, feedType);
            if (debugInfoEnabled)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Store product inventory send to Ametys");
                sb.AppendLine("The Response is");
                sb.AppendLine("Submit feed result");
                sb.AppendLine(submitResult);
                sb.AppendLine();
                await LogMessageAsync(sb.ToString());
            }
            return true;
        }
        catch (Exception exc)
        {
            await _logger.ErrorAsync("Stock Sending", exc);
            if (debugInfoEnabled)
            {
                var msg = string.Format("Problems appeared while Sending {0} Stocks", exc.Message);
                await LogMessageAsync(msg);
            }
            return false;
        }
    }

    public async Task DoWork()
    {
        var amazonSettings = await _settingService.LoadSettingAsync<AmazonSettings>();
        var currentDate = DateTime.UtcNow;

        // .Days truncates, so a gap of 80 days and 23 hours counts as 80 and does not trigger the
        // reset.
        var daysDifference = (currentDate - amazonSettings.LastUpdated).Days;
        // A LastUpdated in the future or more than 80 days back is reset to now and saved at once.
        // The stored value then stays in range even if a store fails and the final save is
        // skipped.
        if (daysDifference < 0 || daysDifference > 80)
        {
            amazonSettings.LastUpdated = currentDate;
            // Store id 0 saves the value as the shared setting for all stores, and true clears the
            // settings cache.
            await _settingService.SaveSettingAsync(amazonSettings, x => x.LastUpdated, 0, true);
        }

        bool allStoresProcessed = true;

        foreach (var store in await _storeService.GetAllStoresAsync())
        {
            if (debugInfoEnabled)
                await LogMessageAsync($"Process stock Store_{store.Name}.");

            var isUpdated = await ProcessOrdersAsync(store);
            if (debugInfoEnabled)
                await LogMessageAsync($"Is_Store_{store.Name}_AccessTokenUpdated: {isUpdated}");

            // One failing store marks the run incomplete, but the loop still goes on to process
            // the remaining stores.
            if (!isUpdated)
                allStoresProcessed = false;

            if (amazonSettings.SendTrackNumber)
            {
                if (debugInfoEnabled)
                    await LogMessageAsync($"Store_{store.Name}.SendTrackNumber");

                var isTrackUpdated = await InsertTracksAndSendAmazonServiceAsync(store);

                if (debugInfoEnabled)
                    await LogMessageAsync($"Is_Store_{store.Name}_TrackNumberUpdated: {isTrackUpdated}");

                if (!isTrackUpdated) allStoresProcessed = false;
            }
        }

        // LastUpdated advances only after a run with no failures, so after a failed run the next
        // run sees the old value again.
        if (allStoresProcessed)
        {
            amazonSettings.LastUpdated = currentDate;
            await _settingService.SaveSettingAsync(amazonSettings, x => x.LastUpdated, 0, true);
        }
    }
}

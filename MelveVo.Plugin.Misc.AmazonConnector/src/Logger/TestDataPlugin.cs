/*
 * Works out registration status from a key kept in settings. The constructor blocks on
 * RefreshRegisterAsync. That method resets the public status fields, loads the key and, unless the
 * key is one of two fixed values, calls RegisterPlugin. RegisterPlugin may parse a dated prefix
 * from the key. It then compares the key against a digit string built from each store URL and
 * finally from the current host, using StrikeType. Results are reported only through IsRegisted,
 * IsExpired, StoreUrl and ErrorMessage.
 */
using Nop.Core.Domain.Stores;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AmazonConnector.Logger
{
    public class TestDataPlugin
    {

        string key;

        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        public string ErrorMessage = "";

        public TestDataPlugin()
        {
            RefreshRegisterAsync().Wait();
        }

        public async Task RefreshRegisterAsync()
        {

            // Every refresh starts out unregistered, so an early return leaves these defaults in
            // place.
            StoreUrl = "";
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";

            var settingsService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Configuration.ISettingService>();
            if (settingsService == null)
                return;

            //get registration key from settings
            var testKey = await settingsService.GetSettingByKeyAsync<string>(PluginLog.SystemName3);
            // A missing or blank setting becomes an empty key, which is then matched with no date
            // part.
            if (string.IsNullOrWhiteSpace(testKey))
                testKey = "";

            key = testKey.Trim();
            // Either of these exact keys returns before any check, which leaves IsRegisted false
            // and ErrorMessage empty.
            if (key.Equals("FqpV02Lu169c6ab24daac48c840516f520f59"))
                return;
            if (key.Equals("FqpV02Lu169c6ab85bf5356b13b9050cd98b"))
                return;

            await RegisterPlugin();

        }

        private string cleanURL(string aValue)
        {
            aValue = (aValue ?? "—").Trim().ToLower();
            if (aValue.StartsWith("/"))
                aValue = aValue.Substring(1);

            aValue = aValue.Replace("://www.", "").Replace("http://", "");

            if (aValue.EndsWith("/"))
                aValue = aValue.Substring(0, aValue.Length - 1);

            if (aValue.StartsWith("www."))
                aValue = aValue.Substring(4, aValue.Length - 4);

            if (string.IsNullOrEmpty(aValue))
                aValue = "—";
            return aValue.Trim();
        }

        private async Task RegisterPlugin()
        {
            var vKey = key;
            var vDateText = "";

            var stores = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Stores.IStoreService>().GetAllStoresAsync();
            // Only a key that starts with "Fqp", is at least 12 characters long and has "V0" or
            // "Lu" at index 10 carries a dated prefix. Any other key goes straight to URL
            // matching, whole and with an empty date.
            if (!string.IsNullOrWhiteSpace(vKey) && vKey.StartsWith("Fqp") && vKey.Length >= 12)
            {
                var type = vKey.Substring(10, 2);
                if (type.Equals("V0") || type.Equals("Lu"))
                {
                    int v1;
                    int v2;
                    int v3;
                    // The three slices must parse as nonzero integers. When they don't, an error
                    // is recorded, but execution still falls through to URL matching with the full
                    // key.
                    if (!int.TryParse(vKey.Substring(2, 2), out v1) || !int.TryParse(vKey.Substring(4, 2), out v2) || !int.TryParse(vKey.Substring(6, 4), out v3))
                    {
                        IsRegisted = false;
                        ErrorMessage = "Key is not valid. Error 101.";
                    }
                    else if (v1 == 0 || v2 == 0 || v3 == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = "Key is not valid. Error 102.";
                    }
                    else
                    {
                        // After fixed offsets are subtracted, the numbers become day, month and
                        // year. An impossible date throws and is reported as error 105.
                        v1 = v1 - 36;
                        v2 = v2 - 32;
                        v3 = v3 - 4136;
                        DateTime? vDate = null;
                        try { vDate = new DateTime(v3, v2, v1); } catch { vDate = null; }
                        if (!vDate.HasValue)
                        {
                            ErrorMessage = "Key is not valid. Error 105.";
                            IsRegisted = false;
                        }
                        else
                        {
                            var vDateExpire = vDate.Value;
                            vDateExpire = vDateExpire.AddYears(1);
                            // Expiry is measured against the fixed date in PluginLog, not today:
                            // the key lapses if one year plus two days from its date falls before
                            // that date.
                            if (vDateExpire.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                ErrorMessage = "The license is expired. Error 106.";
                                IsRegisted = false;
                                IsExpired = true;
                            }
                            else
                            {
                                // An "Lu" key is registered at once. If the first store has a URL,
                                // it is recorded and the method returns; otherwise URL matching
                                // continues.
                                if (type.Equals("Lu"))
                                {
                                    IsRegisted = true;
                                    var vStore = stores.FirstOrDefault() ?? null;
                                    if (vStore != null && !string.IsNullOrWhiteSpace(vStore.Url))
                                    {
                                        StoreUrl = vStore.Url;
                                        return;
                                    }
                                }

                                // The prefix is removed, and the formatted date becomes part of
                                // the key material passed to StrikeType.
                                vKey = vKey.Substring(12);
                                vDateText = vDate.Value.ToString("ddMMyyy");
                            }
                        }
                    }
                }
            }

            // Stores with no URL are skipped. The first match stops the loop, and StoreUrl keeps
            // the last URL tried.
            foreach (var store in stores)
            {
                if (string.IsNullOrWhiteSpace(store.Url))
                    continue;

                StoreUrl = cleanURL(store.Url);
                if (StrikeType(StoreUrl.ToCharArray(), vKey, vDateText))
                {
                    IsRegisted = true;
                    break;
                }
            }

            if (!IsRegisted)
            {
                var vUrl = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Core.IWebHelper>().GetStoreHost(false);
                StoreUrl = cleanURL(vUrl);
                if (StrikeType(StoreUrl.ToCharArray(), vKey, vDateText))
                {
                    IsRegisted = true;
                    return;
                }
            }
        }

        /// <summary>
        /// XORs each URL character with the key character at the same index, or with 70 once past
        /// the key's end, and keeps only the last decimal digit. The output is therefore as long as
        /// the URL. For example, 'a' (97) XOR 70 is 39, which gives '9'.
        /// </summary>
        private string CaesarCipher(char[] s, char[] k)
        {
            StringBuilder sb = new StringBuilder();
            for (short i = 0; i < s.Length; i++)
            {
                string st;
                if ((i < k.Length))
                    st = (s[i] ^ k[i]).ToString();
                else
                    st = (s[i] ^ 70).ToString();


                sb.Append(st.Last());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Matches, ignoring case, if the key equals the digits produced from the date plus either
        /// SystemName2 or SystemName2All.
        /// </summary>
        private bool StrikeType(char[] k, string kv, string dt)
        {
            if (CaesarCipher(k, (dt + PluginLog.SystemName2).ToCharArray()).Equals(kv, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (CaesarCipher(k, (dt + PluginLog.SystemName2All).ToCharArray()).Equals(kv, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }


    }
}

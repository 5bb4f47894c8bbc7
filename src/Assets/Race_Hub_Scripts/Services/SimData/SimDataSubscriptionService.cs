using System.Collections.Concurrent;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The sim values the wheel leds listen to. Each subscription pulls its value from
    /// GlobalSimData when updated.
    /// </summary>
    public static class SimDataSubscriptionService
    {
        public static readonly ConcurrentDictionary<KeyShort, SimDataObject<KeyShort>> SimDataSubscriptions =
            new ConcurrentDictionary<KeyShort, SimDataObject<KeyShort>>();

        public static readonly ConcurrentDictionary<FIA_Flags, SimDataBool<FIA_Flags>> SimDataSubscriptionsFlags =
            new ConcurrentDictionary<FIA_Flags, SimDataBool<FIA_Flags>>();

        /// <summary>
        /// Pulls the current value of every subscription. Values not published yet are left as
        /// they are.
        /// </summary>
        public static void UpdateAllSubscriptions()
        {
            foreach (var subscription in SimDataSubscriptions)
            {
                var value = GlobalSimData.GetValue_DataDictionary(subscription.Key);
                if (value != null)
                {
                    subscription.Value.UpdateSimData(subscription.Key, value);
                }
            }

            foreach (var subscription in SimDataSubscriptionsFlags)
            {
                subscription.Value.UpdateSimData(subscription.Key, GlobalSimData.GetValue_FlagDictionary(subscription.Key));
            }
        }

        /// <summary>
        /// Resets every subscription to no sim data
        /// </summary>
        public static void ClearAllSimDataValues()
        {
            foreach (var subscription in SimDataSubscriptions)
            {
                subscription.Value.ClearSimData();
            }

            foreach (var subscription in SimDataSubscriptionsFlags)
            {
                subscription.Value.ClearSimData();
            }
        }
    }
}

// Plain stand-in for the payments onboarding service (billing), loaded by file name by the
// upgrade screen. It answers unpaid: it recommends nothing and accepts no order unless a test's
// own call sets AcceptOrders.
using System;
using System.Collections.Generic;
using OnBoardingServiceAccess.CDM;

namespace OnBoardingServiceAccess.Consumer
{
    public class OnBoardingServiceAccessConsumerImpl : IOnBoardingServiceAccessConsumer
    {
        /// <summary>Set only by a test's own call.</summary>
        public static bool AcceptOrders { get; set; }

        public static OnBoardingServiceAccessConsumerImpl GetInstanceForNewCompany()
        {
            return new OnBoardingServiceAccessConsumerImpl();
        }

        public bool Recommend(string realmId, string emailId)
        {
            return AcceptOrders;
        }

        public List<MasterAccount> findAccounts()
        {
            return new List<MasterAccount>();
        }

        public MerchantOrder CreateMerchantOrder(MerchantOrder order)
        {
            if (!AcceptOrders)
                return new MerchantOrder { Status = DecisionEnum.DECLINE };
            order.Id = Guid.NewGuid().ToString("N");
            order.RealmId = string.IsNullOrEmpty(order.RealmId) ? DateTime.UtcNow.Ticks.ToString() : order.RealmId;
            order.Status = DecisionEnum.ACCEPT;
            return order;
        }

        public string GetAutoLogin(string realmId)
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}

/*
 * Checks IncentiveCollection.LotteryOdds: 100 is accepted and read back, while 1, 0 and -1 each
 * make the setter throw ArgumentOutOfRangeException. A persistence test saves odds of 50 with an
 * IncentiveEmail and ends the session. It then reloads the collection by id and compares id, odds
 * and email.
 */
namespace TestNAssess.FollowUp
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using MyNHibernateContrib;
    using NAssess;
    using NAssess.FollowUp;

    [TestClass()]
    public class IncentivePoolTest : TestBase
    {
        [TestMethod()]
        public void LotteryOddsAgainstTest()
        {
            IncentiveCollection pool = new IncentiveCollection();

            int val = 100;
            pool.LotteryOdds = val;
            Assert.AreEqual(val, pool.LotteryOdds, "NAssess.FollowUp.IncentiveCollection.LotteryOddsAgainst was not set correctly.");
        }

        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        [TestMethod()]
        public void LotteryOddsAgainstNotLotteryTest()
        {
            IncentiveCollection pool = new IncentiveCollection();

            int val = 1;
            // A positive value is still rejected here: 1 fails just as 0 and -1 do.
            pool.LotteryOdds = val;
        }

        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void LotteryOddsAgainstRangeTest1()
        {
            IncentiveCollection pool = new IncentiveCollection();

            int val = 0;
            pool.LotteryOdds = val;
        }

        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void LotteryOddsAgainstRangeTest2()
        {
            IncentiveCollection pool = new IncentiveCollection();

            int val = -1;
            pool.LotteryOdds = val;
        }

        [TestMethod()]
        public void IncentivePoolPersistenceTest()
        {
            IncentiveCollection pool = new IncentiveCollection();

            pool.LotteryOdds = 50;
            pool.Email = new IncentiveEmail();

            mgr.Save(pool);

            DbMgr.EndSession();

            IncentiveCollection result = DbMgr.Get<IncentiveCollection>(pool.Id);

            // If the session returned the same instance, the comparisons below would prove nothing
            // about storage, so the test ends Inconclusive.
            if (pool == result)
                Assert.Inconclusive("Test no good if they are the same object.");
            Assert.AreEqual(pool.Id, result.Id);
            Assert.AreEqual(pool.LotteryOdds, result.LotteryOdds);
            // The reloaded email is a separate object, so this comparison goes through
            // IncentiveEmail's Equals.
            Assert.AreEqual<IncentiveEmail>(pool.Email, result.Email);
        }
    }
}

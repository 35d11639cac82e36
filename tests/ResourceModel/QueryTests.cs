/*
 * Checks that LINQ operators over a ResourceQuery of contacts become the query string of the
 * request address, and that operators with no such form throw NotSupportedException. Contacts
 * builds a fresh query on a fixed collection address. Address casts the result back and strips
 * that address, so each assertion compares only the part from "?" on.
 */
using System;
using System.Linq;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.LiveFX.ResourceModel.Query;
using Xunit;

namespace Tests.ResourceModel
{
    public class QueryTests
    {
        static ResourceQuery<ContactResource> Contacts()
        {
            return new ResourceQuery<ContactResource>("ticket", AuthenticationTokenType.UserToken, new Uri("http://127.0.0.1:8797/V4.0/Contacts"));
        }

        /// <summary>
        /// The cast only succeeds for queries that started from Contacts; stripping the base leaves
        /// text such as "?$top=5".
        /// </summary>
        static string Address(IQueryable<ContactResource> query)
        {
            return ((ResourceQuery<ContactResource>)query).ToUri().ToString().Replace("http://127.0.0.1:8797/V4.0/Contacts", "");
        }

        [Fact]
        public void WhereOrderSkipTakeGiveTheRequestAddress()
        {
            string name = "Ann";
            // The captured local is evaluated and written as the quoted literal 'Ann', and each
            // comparison operand gets its own parentheses.
            Assert.Equal("?$filter=((GivenName) eq ('Ann')) and ((Cid) gt (3))&$orderby=FamilyName,Birthday desc&$skip=10&$top=5",
                Address(Contacts().Where(c => c.GivenName == name && c.Cid > 3).OrderBy(c => c.FamilyName).ThenByDescending(c => c.Birthday).Skip(10).Take(5)));
            // Two Where calls are joined with "and", the earlier filter on the left.
            Assert.Equal("?$filter=((startswith(FamilyName,'B')) or (contains(tolower(NickName),'x'))) and ((Cid) ne (4))",
                Address(Contacts().Where(c => c.FamilyName.StartsWith("B") || c.NickName.ToLower().Contains("x")).Where(c => c.Cid != 4)));
            // Options follow the order the operators were applied, so $orderby comes before
            // $filter here; "!" becomes not(...).
            Assert.Equal("?$orderby=Cid desc&$filter=not(((Cid) add (1)) le ((2) mul (Cid)))",
                Address(Contacts().OrderByDescending(c => c.Cid).Where(c => !(c.Cid + 1 <= 2 * c.Cid))));
            // An identity Select adds nothing to the address.
            Assert.Equal("?$top=5", Address(Contacts().Take(5).Select(c => c)));
        }

        [Fact]
        public void UnsupportedOperatorsThrow()
        {
            // ToString is expected to throw for a string Replace call, a conditional expression,
            // Distinct, and the Where overload that takes an index.
            Assert.Throws<NotSupportedException>(() => Contacts().Where(c => c.FamilyName.Replace("a", "b") == "c").ToString());
            Assert.Throws<NotSupportedException>(() => Contacts().Where(c => (c.Cid > 1 ? c.GivenName : c.FamilyName) == "c").ToString());
            Assert.Throws<NotSupportedException>(() => Contacts().Distinct().ToString());
            Assert.Throws<NotSupportedException>(() => Contacts().Where((c, i) => i > 1).ToString());
        }
    }
}

/*
 * Hosts the web app in memory, shared by this class's tests, and checks that the client's location
 * filter menu service reads local authority records from it.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class StandInServerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> factory;

        public StandInServerTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
        }

        [Fact]
        public async Task LocationFilterMenuServiceReadsTheLocalAuthorities()
        {
            // CreateClient returns an HttpClient routed to the in-memory server, so no network is
            // involved.
            var service = new LocationFilterMenuService(factory.CreateClient());

            var localAuthorities = await service.GetLocalAuthorities();

            // Single fails unless exactly one authority has ID 1.
            var hartlepool = Assert.Single(localAuthorities, l => l.ID == 1);
            Assert.Equal("Hartlepool", hartlepool.Name);
            Assert.Equal(1, hartlepool.RegionID);
            Assert.Equal(1, hartlepool.CountryID);
            Assert.True(hartlepool.HouseholdCount > 0);
            Assert.Contains(localAuthorities, l => l.CountryID == 4 && l.RegionID == 0);
        }
    }
}

/*
 * Fetches, asynchronously, the lists of technologies and installation types that are allowed as
 * choices.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public interface IDataPopulatorService
    {
        public Task<List<Technology>> GetAllowedTechnologyTypes();
        public Task<List<InstallationType>> GetAllowedInstallationTypes();
    }
}

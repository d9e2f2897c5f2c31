using System;
using System.Collections.Generic;
using System.Linq;

namespace GuestMobileApp.Services
{
    /// <summary>
    /// Runs the public UpdateTo{build} methods of a platform's migration service that are newer than the stored migration build.
    /// </summary>
    public abstract class AbstractMigrationService
    {
        private const string MigrationPrefix = "UpdateTo";

        public abstract int GetInitialMigrationBuild();

        public abstract void PerformMigrations();

        public IEnumerable<string> GetMethodNames(Type type, int fromBuild)
        {
            return type.GetMethods()
                .Where(method => method.Name.StartsWith(MigrationPrefix, StringComparison.Ordinal) && GetUpgradeVersion(method.Name) > fromBuild)
                .OrderBy(method => GetUpgradeVersion(method.Name))
                .Select(method => method.Name)
                .ToList();
        }

        public int GetUpgradeVersion(string methodName)
        {
            return int.Parse(methodName.Substring(MigrationPrefix.Length));
        }
    }
}

/*
 * Runs the plugin's database migration. If a solution folder above the working directory has an
 * EntityFrameworkCore project with no Migrations folder, it launches the ABP CLI to create the
 * initial migration and stops there. Otherwise it runs every registered schema migrator in turn,
 * then the data seeders. Each folder check finds the solution path again by walking up from the
 * current directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;

public class TALDARENPluginDbMigrationService : ITransientDependency
{
    private readonly IDataSeeder _dataSeeder;
    private readonly IEnumerable<ICMSPluginDbSchemaMigrator> _dbSchemaMigrators;
    private readonly ILogger<TALDARENPluginDbMigrationService> _logger;

    public TALDARENPluginDbMigrationService(
        IDataSeeder dataSeeder,
        IEnumerable<ICMSPluginDbSchemaMigrator> dbSchemaMigrators,
        ILogger<TALDARENPluginDbMigrationService> logger)
    {
        _dataSeeder = dataSeeder;
        _dbSchemaMigrators = dbSchemaMigrators;
        _logger = logger;
    }

    public async Task MigrateAsync()
    {
        // When the initial migration is launched, this run skips schema migration and seeding, and
        // the started CLI process is not awaited.
        var initialMigrationAdded = AddInitialMigrationIfNotExist();

        if (initialMigrationAdded)
        {
            return;
        }

        _logger.LogDebug("Started database migrations...");

        // Schema changes run first, so seed contributors write to tables that already exist.
        await MigrateDatabaseSchemaAsync().ConfigureAwait(false);
        await SeedDataAsync().ConfigureAwait(false);

        _logger.LogDebug($"Successfully completed host database migrations.");

        _logger.LogDebug("You can safely end this process...");
    }

    private async Task MigrateDatabaseSchemaAsync()
    {
        _logger.LogDebug("Migrating schema for database...");
        // Migrators run one after another in the order the container yields them; one that throws
        // stops the rest and the seeding.
        foreach (var migrator in _dbSchemaMigrators)
        {
            await migrator.MigrateAsync().ConfigureAwait(false);
        }
    }

    private async Task SeedDataAsync()
    {
        _logger.LogDebug("Executing database seed...");

        // Both key and value are the connection string name "WareTaldarenUtilityApi". No
        // "SeedTestData" property is set, so SampleDataSeedContributor adds no sample rows from
        // this call.
        await _dataSeeder.SeedAsync(new DataSeedContext().
            WithProperty(TALDARENPluginDbProperties.ConnectionStringName, TALDARENPluginDbProperties.ConnectionStringName)).ConfigureAwait(false);
    }

    private bool AddInitialMigrationIfNotExist()
    {
        try
        {
            // A missing solution folder or src directory throws inside the lookup; catching it
            // here sends runs outside a source tree straight to normal migration.
            if (!DbMigrationsProjectExists())
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        try
        {
            // Only an absent Migrations folder triggers creation; an existing empty folder counts
            // as present.
            if (!MigrationsFolderExists())
            {
                AddInitialMigration();
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            _logger.LogWarning("Couldn't determinate if any migrations exist : " + e.Message);
            return false;
        }
    }

    private bool DbMigrationsProjectExists()
    {
        var dbMigrationsProjectFolder = GetEntityFrameworkCoreProjectFolderPath();

        return dbMigrationsProjectFolder != null;
    }

    private bool MigrationsFolderExists()
    {
        var dbMigrationsProjectFolder = GetEntityFrameworkCoreProjectFolderPath();

        return Directory.Exists(Path.Combine(dbMigrationsProjectFolder, "Migrations"));
    }

    private void AddInitialMigration()
    {
        _logger.LogDebug("Creating initial migration...");

        string argumentPrefix;
        string fileName;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            argumentPrefix = "-c";
            fileName = "/bin/bash";
        }
        else
        {
            argumentPrefix = "/C";
            fileName = "cmd.exe";
        }

        var projectFolderPath = GetEntityFrameworkCoreProjectFolderPath();
        ProcessStartInfo procStartInfo;
        if (argumentPrefix == "-c")
        {
            procStartInfo = new ProcessStartInfo(fileName);
            procStartInfo.ArgumentList.Add(argumentPrefix);
            // bash -c takes the next argument as $0 and the one after it as $1, so "$1" in the
            // script expands to the project folder path.
            procStartInfo.ArgumentList.Add("abp create-migration-and-run-migrator \"$1\"");
            procStartInfo.ArgumentList.Add(fileName);
            procStartInfo.ArgumentList.Add(projectFolderPath ?? string.Empty);
        }
        else
        {
            // On Windows the whole command goes to cmd /C as a single argument string, with the
            // path wrapped in quotes.
            procStartInfo = new ProcessStartInfo(fileName, $"{argumentPrefix} \"abp create-migration-and-run-migrator \"{projectFolderPath}\"\"");
        }

        try
        {
            Process.Start(procStartInfo);
        }
        catch (Exception)
        {
            throw new Exception("Couldn't run ABP CLI...");
        }
    }

    private string? GetEntityFrameworkCoreProjectFolderPath()
    {

        var slnDirectoryPath = GetSolutionDirectoryPath();

        if (slnDirectoryPath == null)
        {
            throw new Exception("Solution folder not found!");
        }

        var srcDirectoryPath = Path.Combine(slnDirectoryPath, "src");

        // Returns the first subdirectory of src whose path ends in ".EntityFrameworkCore", such as
        // src/Foo.EntityFrameworkCore, or null when none exists.
        return Directory.GetDirectories(srcDirectoryPath).FirstOrDefault(d => d.EndsWith(".EntityFrameworkCore"));
    }

    private string? GetSolutionDirectoryPath()
    {
        var currentDirectory = new DirectoryInfo(Directory.GetCurrentDirectory());

        // The search starts at the parent of the working directory and climbs until a folder
        // holding a .sln file is found or the root is reached.
        while (Directory.GetParent(currentDirectory.FullName) != null)
        {
            currentDirectory = Directory.GetParent(currentDirectory.FullName);

            if (Directory.GetFiles(currentDirectory.FullName).FirstOrDefault(f => f.EndsWith(".sln")) != null)
            {
                return currentDirectory.FullName;
            }
        }

        return null;
    }
}

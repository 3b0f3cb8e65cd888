/*
 * Maps the data model to database tables and runs a one-time schema setup per process. The
 * constructor does the setup under a static lock, so first contexts made at the same time do not
 * race; later contexts see the flag and skip the setup. OnModelCreating puts unique indexes on
 * names and serial numbers and sets the required links and cascade rules. Services share a context
 * and commit through TrySaveChanges.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// The agent's database: PostgreSQL through the "DbLayerContext" connection string of the
    /// application's config file. The first context of a process creates the database and its
    /// schema when they are missing, with one Feature row per VcpFunction member.
    /// </summary>
    public class DbLayerContext : DbContext
    {
        /// <summary>
        /// Shared by all instances, so the setup check and the seeding run for one context at a
        /// time.
        /// </summary>
        private static readonly object SchemaLock = new object();
        /// <summary>
        /// Stays true for the life of the process once set, so a database dropped later is not
        /// recreated until the process restarts.
        /// </summary>
        private static bool isSchemaReady;

        public DbSet<Monitor> Monitors { get; set; }
        public DbSet<HostPc> HostPcs { get; set; }
        public DbSet<Feature> Features { get; set; }
        public DbSet<FeatureValue> FeatureValues { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<AdGroup> AdGroups { get; set; }
        public DbSet<UserPreferences> UserPreferences { get; set; }
        public DbSet<Profile> Profiles { get; set; }
        public DbSet<MonitorProfile> MonitorProfiles { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public DbSet<MonitorTag> MonitorTags { get; set; }
        public DbSet<Scheduler> Schedulers { get; set; }
        public DbSet<OnBoardMonitor> OnBoardMonitors { get; set; }
        public DbSet<TransferStatus> TransferStatuses { get; set; }

        public DbLayerContext()
        {
            lock (SchemaLock)
            {
                if (!isSchemaReady)
                {
                    // EnsureCreated returns true only when it created the database, so features
                    // are seeded once and not on every start against an existing database.
                    if (Database.EnsureCreated())
                    {
                        // Each enum member becomes a row whose FeatureEnum holds the member's
                        // integer value; FeatureService later finds rows by that value.
                        foreach (VcpFunction vcpFunction in System.Enum.GetValues(typeof(VcpFunction)))
                        {
                            Features.Add(new Feature { FeatureEnum = (int)vcpFunction });
                        }

                        // If this save throws, the exception leaves the constructor before
                        // isSchemaReady is set, so the next context runs the check again.
                        SaveChanges();
                    }

                    // Reached whether or not the database was new, so later contexts skip
                    // EnsureCreated entirely.
                    isSchemaReady = true;
                }
            }
        }

        /// <summary>
        /// Saves the pending changes; on failure they are dropped, so the context stays usable,
        /// and false is returned.
        /// </summary>
        internal bool TrySaveChanges()
        {
            try
            {
                SaveChanges();
                return true;
            }
            catch (Exception)
            {
                // Clearing the tracker drops every tracked entity, including ones loaded before
                // this save, so callers must reload their entities after a false result.
                ChangeTracker.Clear();
                return false;
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Reads the connection string each time a context is configured; if there is no entry
            // named DbLayerContext, the indexer returns null and this line throws.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings[nameof(DbLayerContext)].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // With these unique indexes, a second row with the same serial number or machine name
            // fails on save, and TrySaveChanges turns that failure into false.
            modelBuilder.Entity<Monitor>().HasIndex(monitor => monitor.SerialNumber).IsUnique();
            modelBuilder.Entity<HostPc>().HasIndex(hostPc => hostPc.MachineName).IsUnique();
            // Every FeatureValue must point to a Feature, and Feature has no collection back to
            // it. TypeId has no foreign key, so deleting a monitor or a profile leaves its values
            // in place unless DeleteByType removes them.
            modelBuilder.Entity<FeatureValue>().HasOne(featureValue => featureValue.Feature).WithMany().IsRequired();
            modelBuilder.Entity<User>().HasIndex(user => user.UserName).IsUnique();
            // A many-to-many link with no navigation on AdGroup, so EF Core builds a join table
            // for the pair.
            modelBuilder.Entity<User>().HasMany(user => user.AdGroups).WithMany();
            // Each preference must have a user, and deleting a user deletes its preferences.
            modelBuilder.Entity<User>().HasMany(user => user.UserPreference).WithOne(preference => preference.User)
                .IsRequired().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<AdGroup>().HasIndex(adGroup => adGroup.GroupUniqueName).IsUnique();
            modelBuilder.Entity<Profile>().HasIndex(profile => profile.ProfileUniqueName).IsUnique();
            // A one-to-one link on a shadow MonitorId key, so each monitor has at most one profile
            // link, and deleting the monitor deletes that link.
            modelBuilder.Entity<MonitorProfile>().HasOne(link => link.Monitor).WithOne().HasForeignKey<MonitorProfile>("MonitorId")
                .IsRequired().OnDelete(DeleteBehavior.Cascade);
            // Many monitors may share one profile; deleting the profile removes its links.
            modelBuilder.Entity<MonitorProfile>().HasOne(link => link.Profile).WithMany().IsRequired().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Tag>().HasIndex(tag => tag.TagUniqueName).IsUnique();
            // Deleting either the monitor or the tag removes the link row.
            modelBuilder.Entity<MonitorTag>().HasOne(link => link.Monitor).WithMany().IsRequired().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<MonitorTag>().HasOne(link => link.Tag).WithMany().IsRequired().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Scheduler>().HasIndex(scheduler => scheduler.SchedulerUniqueName).IsUnique();
            // The monitor is optional, so a scheduler may have none; deleting a monitor deletes
            // its schedulers.
            modelBuilder.Entity<Scheduler>().HasOne(scheduler => scheduler.Monitor).WithMany().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<OnBoardMonitor>().HasIndex(onBoardMonitor => onBoardMonitor.SerialNumber).IsUnique();
        }
    }
}

/*
 * Runs the synchronization and document layers end to end against one in-process Server.
 * ServersHost starts the server on first use and routes every HTTP request through it as a proxy.
 * A static constructor maps five local entity types onto territory, question, template, survey and
 * answer collections. InitializeAsync performs the organization pick that most tests start from.
 * The tests check results in the local SQLite tables and in the server's CRM sets, and they change
 * those sets directly to set up cases. These cover sign-in and role refusal, paged up- and
 * downloads, SharePoint picture uploads, duplicate creates, server changes during paging, a table
 * that cannot store a row, and the force-sync flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SQLite;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.SharePoint.DataStores;
using Talnerex.SEM.SharePoint.Services;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.Jobs;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Talnerex.SEM.Synchronization.Platform;
using TradeCensus.Servers;
using Xunit;

namespace TradeCensus.Tests
{
    /// <summary>
    /// One Servers instance for the test process, reached the way the device reaches it: through the proxy
    /// setting, trusting its CA through SSL_CERT_FILE (set in the native environment before the first TLS use).
    /// </summary>
    internal static class ServersHost
    {
        /// <summary>
        /// Lazy&lt;T&gt; runs the start-up at most once, on the first read of Server, even when
        /// several tests read it at the same time.
        /// </summary>
        private static readonly Lazy<Server> server = new Lazy<Server>(() =>
        {
            var started = Server.Start(0, Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N")));
            // One row per page where a query sets no size, so the downloads go through their paging paths.
            started.Crm.PageSize = 1;
            // An overwrite value of 1 replaces any SSL_CERT_FILE already set in the process.
            setenv("SSL_CERT_FILE", started.CaPath, 1);
            var proxy = new WebProxy("http://127.0.0.1:" + started.Port);
            // Both the HttpClient and the WebRequest default proxies are set, so requests from
            // either stack reach the server's port.
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
            return started;
        });

        public static Server Server => server.Value;

        /// <summary>
        /// The environment variable is set through libc, which ties this host to Unix-like systems.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);
    }

    public sealed class TcTerritory : Entity
    {
        public string Name { get; set; }
    }

    public sealed class TcQuestion : Entity
    {
        public string QuestionText { get; set; }
        /// <summary>
        /// Filled from the linked template's validity start through the "tpl." alias in the
        /// mapping.
        /// </summary>
        public DateTime? ValidFrom { get; set; }
    }

    public sealed class TcSurvey : Entity
    {
    }

    /// <summary>
    /// ITrackableEntity adds the CreatedOn and ModifiedOn times that the template filter in the
    /// paging test compares against.
    /// </summary>
    public sealed class TcTemplate : Entity, ITrackableEntity
    {
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }

    public sealed class TcAnswer : Entity
    {
        /// <summary>
        /// Read from the server's lookup value and sent through the association declared in the
        /// mapping.
        /// </summary>
        public Guid? SurveyId { get; set; }
        public Guid? QuestionId { get; set; }
        public string StringValue { get; set; }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another. These tests share a single server
    /// whose sets they read and change.
    /// </summary>
    [Collection("Servers")]
    public class ServersSyncTests
    {
        private const string Enumerator = "enumerator@tradecensus.example";
        /// <summary>
        /// The survey that the uploaded answer is bound to. It is checked back as the answer's
        /// questionnaire lookup value.
        /// </summary>
        private static readonly Guid SubmittedSurvey = new Guid("80000000-0000-4000-8000-000000000002");

        static ServersSyncTests()
        {
            // Each mapping pairs an entity set name with property-to-attribute names. The Id
            // property maps to the entity's key attribute.
            Mapper.RegisterType<TcTerritory>(new Mapping
            {
                Collection = "hsem_tradecensusterritories",
                Attributes = new Dictionary<string, string> { { "Id", "hsem_tradecensusterritoryid" }, { "Name", "hsem_name" } }
            });
            Mapper.RegisterType<TcQuestion>(new Mapping
            {
                Collection = "ava_questions",
                Attributes = new Dictionary<string, string> { { "Id", "ava_questionid" }, { "QuestionText", "ava_question1" }, { "ValidFrom", "tpl.ava_validitystart" } }
            });
            Mapper.RegisterType<TcTemplate>(new Mapping
            {
                Collection = "ava_tctemplates",
                Attributes = new Dictionary<string, string> { { "Id", "ava_tctemplateid" }, { "Description", "ava_description" } }
            });
            Mapper.RegisterType<TcSurvey>(new Mapping { Collection = "ava_questionnaires", Attributes = new Dictionary<string, string> { { "Id", "ava_questionnaireid" } } });
            // Lookups are read from the _..._value attributes but written through the
            // Associations. Each association is a tuple of property, navigation name and target
            // type, sent as "<navigation>@odata.bind".
            Mapper.RegisterType<TcAnswer>(new Mapping
            {
                Collection = "ava_answers",
                Attributes = new Dictionary<string, string>
                {
                    { "Id", "ava_answerid" }, { "SurveyId", "_ava_questionnaireid_value" }, { "QuestionId", "_ava_questionid_value" }, { "StringValue", "ava_stringvalue" }
                },
                Associations = new List<Tuple<string, string, Type>>
                {
                    Tuple.Create("SurveyId", "ava_questionnaireid", typeof(TcSurvey)),
                    Tuple.Create("QuestionId", "ava_questionid", typeof(TcQuestion))
                }
            });
        }

        /// <summary>Organization pick as the app does it: discovery over every region, then WhoAmI and the user details.</summary>
        private static async Task<SynchronizationContext> InitializeAsync(SemPlatform platform)
        {
            // Reading Server starts the host and sets the proxy and the CA file before the first
            // request below.
            _ = ServersHost.Server;
            var context = new SynchronizationContext(platform);
            // Single() requires discovery across the regions to list exactly one organization.
            var organizations = await context.GetOrganizationsAsync();
            await context.InitializeAsync(organizations.Single());
            return context;
        }

        [Fact]
        public async Task OrganizationPickFindsTheOrganizationAndLoadsTheSignedInUser()
        {
            using (var platform = new SemPlatform(Enumerator))
            {
                var context = await InitializeAsync(platform);

                // The pick stores the organization's Web API URI and the signed-in user's id in
                // the platform configuration.
                Assert.Equal("https://tradecensus.api.crm4.dynamics.com/api/data/v8.0/", platform.GetConfiguration("OrganizationWebApiUri"));
                Assert.Equal("10000000-0000-4000-8000-000000000001", platform.GetConfiguration("UserId"));
                var user = context.GetCurrentUser();
                Assert.Equal("Esther Enumerator", user.FullName);
                Assert.Equal(Enumerator, user.DomainName);
                Assert.True(user.HasRole("Survey: Tablet Access"));
                Assert.Equal("Trade Census Enumerator", user.Profile.Name);
                // Initializing again without an organization, before any synchronization has run,
                // reports SynchronizationRequired.
                Assert.Equal(SynchronizationStatus.SynchronizationRequired, await context.InitializeAsync());
            }
        }

        [Fact]
        public async Task UserWithoutRolesIsRefusedWithCode3000()
        {
            using (var platform = new SemPlatform("noroles@tradecensus.example"))
            {
                // Discovery lists the organization, but its Web API answers 500 "no roles are assigned to user".
                var exception = await Assert.ThrowsAsync<SynchronizationAuthenticationException>(() => InitializeAsync(platform));
                // The refusal carries the code at the start of its message.
                Assert.StartsWith("3000", exception.Message);
            }
        }

        [Fact]
        public async Task SynchronizeDownloadsThroughQueryAndFetchXmlAndUploadsQueuedChanges()
        {
            using (var platform = new SemPlatform(Enumerator))
            {
                var context = await InitializeAsync(platform);
                var server = ServersHost.Server;
                // The jobs run during SynchronizeAsync in the order they are added: UpdateJob,
                // then the territory table sync, then the question fetch.
                context.Jobs.Add(new UpdateJob());
                context.Jobs.Add(new TableSyncJob<TcTerritory>());
                context.Jobs.Add(new FetchXmlJob<TcQuestion>
                {
                    FetchXml = @"<fetch version=""1.0"" count=""4""><entity name=""ava_question""><attribute name=""ava_questionid"" /><attribute name=""ava_question"" /><order attribute=""ava_index"" /><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""tpl""><attribute name=""ava_validitystart"" /><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""0"" /></filter></link-entity></entity></fetch>"
                });

                // Created without an Id, so the locally generated created.Id is what the server
                // row is matched by afterwards.
                var created = new TcAnswer { SurveyId = SubmittedSurvey, QuestionId = new Guid("30000000-0000-4000-8000-000000000012"), StringValue = "front.png" };
                await context.CreateOnlineAsync(created);
                // The update and the delete carry only Ids of rows that already exist on the
                // server.
                await context.UpdateOnlineAsync(new TcAnswer { Id = new Guid("90000000-0000-4000-8000-000000000007"), StringValue = "Kenyatta Avenue Supermarket" });
                await context.DeleteOnlineAsync(new TcAnswer { Id = new Guid("90000000-0000-4000-8000-000000000009") });

                await context.SynchronizeAsync();

                var answers = server.Crm.Set("ava_answers");
                var stored = answers.Single(a => (string)a["ava_answerid"] == created.Id.ToString());
                Assert.Equal("front.png", (string)stored["ava_stringvalue"]);
                Assert.Equal(SubmittedSurvey.ToString(), (string)stored["_ava_questionnaireid_value"]);
                Assert.Equal("Kenyatta Avenue Supermarket", (string)answers.Single(a => (string)a["ava_answerid"] == "90000000-0000-4000-8000-000000000007")["ava_stringvalue"]);
                Assert.DoesNotContain(answers, a => (string)a["ava_answerid"] == "90000000-0000-4000-8000-000000000009");
                // The run also writes a sync log row to the server.
                Assert.Contains(server.Crm.Set("hsem_synclogs"), l => (string)l["hsem_name"] != null);
                // Every queued operation was sent and then removed, so the local Operation table
                // is empty.
                Assert.Empty(await platform.DatabaseConnection.Table<Talnerex.SEM.Synchronization.Operations.Operation>().ToListAsync());

                // Two pages linked by @odata.nextLink.
                Assert.Equal(new[] { "Mombasa Island", "Nairobi Central" }, (await platform.DatabaseConnection.Table<TcTerritory>().ToListAsync()).Select(t => t.Name).OrderBy(n => n));
                // Four pages of four: the fifteen questions of the active template, none of the inactive one.
                var questions = await platform.DatabaseConnection.Table<TcQuestion>().ToListAsync();
                Assert.Equal(15, questions.Count);
                // The question kept its linked-template value, showing the aliased attribute
                // survived paging.
                Assert.Contains(questions, q => q.QuestionText == "Stock counts" && q.ValidFrom == new DateTime(2026, 1, 1));
                Assert.DoesNotContain(questions, q => q.QuestionText.Contains("2025"));
            }
        }

        /// <summary>
        /// Supplies only the site URL that DocumentService uploads to.
        /// </summary>
        private sealed class PicturesSite : Talnerex.SEM.SharePoint.Providers.ISharePointProvider
        {
            public string WebserviceUrl { get; set; } = "https://tradecensus.sharepoint.com/sites/tradecensus";
        }

        [Fact]
        public async Task PicturesGoToSharePointWithTheirMetadata()
        {
            _ = ServersHost.Server;
            using (var platform = new SemPlatform(Enumerator))
            {
                // DocumentContext stores files locally through DocumentDataStore and uploads them
                // through DocumentService.
                var documents = new DocumentContext(platform, new DocumentService(platform, new DocumentDataStore(platform), new PicturesSite()));
                await documents.InitializeAsync();
                // A user and an outlet whose names have an apostrophe, as a survey's picture gets them.
                var file = await documents.AddFileAsync("Trade Census Pictures/s_q_o'neil.png", new byte[] { 1, 2, 3 },
                    new Dictionary<string, string> { { "Outlet", "Mama's Kiosk" }, { "Question", "Photo of the shop front" } });

                // The result maps each uploaded file's Id to the URI it was stored at.
                var uris = await documents.SynchronizeAsync();

                // After unescaping, the path still holds the apostrophe and the spaces from the
                // library and file name.
                Assert.Equal("/sites/tradecensus/Trade Census Pictures/s_q_o'neil.png", Uri.UnescapeDataString(uris[file.Id].AbsolutePath));
                // The server keeps each upload under DataDir/sharepoint/<host>/<path>, with a
                // ".metadata.json" file next to it that holds the fields.
                var stored = Path.Combine(ServersHost.Server.DataDir, "sharepoint", "tradecensus.sharepoint.com", "sites", "tradecensus", "Trade Census Pictures", "s_q_o'neil.png");
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(stored));
                var fields = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(stored + ".metadata.json"));
                Assert.Equal("Mama's Kiosk", (string)fields["Outlet"]);
                Assert.Equal("Photo of the shop front", (string)fields["Question"]);
                // Uploaded files are removed from the local store.
                Assert.Empty(await documents.GetFilesAsync());

                // A site out of reach fails the file with its cause (an inner exception in the log text) and keeps it.
                var away = new DocumentContext(platform, new DocumentService(platform, new DocumentDataStore(platform),
                    new PicturesSite { WebserviceUrl = "https://away.sharepoint.example/sites/tradecensus" }));
                await away.AddFileAsync("Trade Census Pictures/s_q_2.png", new byte[] { 4 }, new Dictionary<string, string> { { "Outlet", "Kiosk" } });
                // The failure surfaces as an AggregateException from SynchronizeAsync.
                await Assert.ThrowsAsync<AggregateException>(() => away.SynchronizeAsync());
                // The first file was already removed, so the single file left is the one that
                // failed.
                Assert.Single(await away.GetFilesAsync());
            }
        }

        [Fact]
        public async Task DuplicateCreateFailsTheSyncWithCrmDuplicateException()
        {
            using (var platform = new SemPlatform(Enumerator))
            {
                var context = await InitializeAsync(platform);
                context.Jobs.Add(new UpdateJob());
                // The server rejects this Id on create as a duplicate, as the assertions below
                // show.
                await context.CreateOnlineAsync(new TcAnswer { Id = new Guid("90000000-0000-4000-8000-000000000008"), StringValue = "again" });

                var exception = await Assert.ThrowsAsync<SynchronizationException>(() => context.SynchronizeAsync());

                // The SynchronizationException holds one AggregateException. Its single inner
                // exception is the duplicate failure.
                var failure = ((AggregateException)exception.Exceptions.Single()).InnerExceptions.Single();
                Assert.IsType<CrmDuplicateException>(failure);
                // The failure keeps its queued operation, so the rejected entity can be read back
                // from it.
                Assert.Equal("again", ((TcAnswer)((CrmException)failure).FailedOperation.Entity).StringValue);
            }
        }

        [Fact]
        public async Task ChangeMadeOnTheServerWhilePagingIsDownloadedByTheNextRun()
        {
            // The fetch has no count, so the server's one-row page size applies. The {0}
            // placeholders take a time, so only templates created or modified after it match.
            var fetch = @"<fetch version=""1.0""><entity name=""ava_tctemplate""><attribute name=""ava_description"" /><order attribute=""ava_name"" /><filter type=""or""><condition attribute=""createdon"" operator=""gt"" value=""{0}"" /><condition attribute=""modifiedon"" operator=""gt"" value=""{0}"" /></filter></entity></fetch>";
            // The same scenario runs for the query-based job and the FetchXML-based job, each on a
            // fresh platform.
            foreach (var job in new IJob[] { new EntitySyncJob<TcTemplate>(), new EntityFetchXmlJob<TcTemplate> { FetchXml = fetch } })
            {
                using (var platform = new SemPlatform(Enumerator))
                {
                    var context = await InitializeAsync(platform);
                    var change = Guid.NewGuid().ToString();
                    var logger = (Logger)platform.Logger;
                    // The handler is declared before it is assigned so that the lambda can
                    // unsubscribe itself.
                    EventHandler<LoggingEventArgs> changeOnServer = null;
                    changeOnServer = (sender, e) =>
                    {
                        // Log messages other than a download report are ignored. The first
                        // download report is the point where paging is under way.
                        if (!e.Message.StartsWith("Downloaded"))
                        {
                            return;
                        }

                        // After the first page of one row, a second later (the server keeps whole seconds), both templates change.
                        logger.InformationLogged -= changeOnServer;
                        // 1100 ms ensures that the change falls in a later whole second than the
                        // first run's start.
                        System.Threading.Thread.Sleep(1100);
                        foreach (var template in ServersHost.Server.Crm.Set("ava_tctemplates"))
                        {
                            // Upserting only ava_description changes both templates and updates
                            // their modified time on the server.
                            ServersHost.Server.Crm.Upsert("ava_tctemplates", Guid.Parse((string)template["ava_tctemplateid"]), new JsonObject { ["ava_description"] = change });
                        }
                    };
                    logger.InformationLogged += changeOnServer;

                    // The first run is interrupted by the change partway through paging. The
                    // second run must still find both templates changed, so the first run may not
                    // record a time that passes over them.
                    await job.ExecuteAsync(context);
                    await job.ExecuteAsync(context);

                    var templates = await platform.DatabaseConnection.Table<TcTemplate>().ToListAsync();
                    Assert.Equal(2, templates.Count);
                    // Both runs download into the same table, so there are only two rows and each
                    // has the new description.
                    Assert.All(templates, t => Assert.Equal(change, t.Description));
                }
            }
        }

        [Fact]
        public async Task RowThatCannotBeStoredFailsTheDownload()
        {
            using (var platform = new SemPlatform(Enumerator))
            {
                var context = await InitializeAsync(platform);
                // A table kept from an earlier version, without the Name column.
                await platform.DatabaseConnection.ExecuteAsync("create table TcTerritory (Id varchar(36) primary key not null)");

                // Storing a downloaded row into the table without a Name column throws, and the
                // job lets the SQLiteException propagate.
                await Assert.ThrowsAsync<SQLiteException>(() => new TableSyncJob<TcTerritory>().ExecuteAsync(context));
            }
        }

        [Fact]
        public async Task ForceSyncFlagIsClearedWhenAnUpgradeCleanedTheDatabase()
        {
            using (var platform = new SemPlatform(Enumerator))
            {
                var context = await InitializeAsync(platform);
                // Synchronized before by a build that stored no version, so this run cleans the database as an upgrade.
                platform.SetConfiguration("LastSynchronized", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // UserOf returns the server's live record for the user, so writing to it changes
                // what the next request sees.
                var user = ServersHost.Server.Crm.UserOf(Enumerator);
                user["hsem_forcesync"] = true;
                try
                {
                    await context.SynchronizeAsync();

                    // After the upgrade cleaned the database, the run clears the flag on the
                    // server.
                    Assert.False((bool)user["hsem_forcesync"]);
                }
                finally
                {
                    // The shared server keeps this user between tests, so the flag is reset even
                    // when the assertion fails.
                    user["hsem_forcesync"] = false;
                }
            }
        }
    }
}

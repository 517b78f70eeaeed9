/*
 * Prepares an ISynchronizationContext for syncing survey, outlet and reference data through three
 * independent extension methods, none of which calls another. RegisterTypes records in the static
 * Mapper how each local model's properties map to server collections and attribute names.
 * RegisterTables creates the matching SQLite tables through the platform's database connection.
 * RegisterJobs fills context.Jobs with sync, query and cleanup jobs for the logged-in user,
 * writing their Id, EnumeratorId and TradeCensusTerritoryId into FetchXML and filter text, and a
 * role check switches the survey queries between an enumerator view and a back-checker view.
 * Because RegisterJobs returns early whenever jobs already exist, the user values from the first
 * registration stay in the job list.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Jobs;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.SEM.Platform.Primitives;
using Talnerex.SEM.Synchronization.OData.Mappings;
using System.Collections.Generic;
using Talnerex.TradeCensus.Mobile.Models.Interfaces;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// Compatibility and extension class for <see cref="Talnerex.SEM.Synchronization.ISynchronizationContext">ISynchronizationContext object.</see>
    /// </summary>
    public static class SynchronizationContextExtensions
    {
        /// <summary>
        /// Reads the logged-in user through currentUserService, then builds and appends the job
        /// list on a task: three jobs added directly, followed by four batches. The user's Id,
        /// EnumeratorId and TradeCensusTerritoryId are copied into the query text at this point, so
        /// later changes to the user object do not reach jobs that are already registered.
        /// </summary>
        public static async Task RegisterJobs(this ISynchronizationContext context, ICurrentUserService currentUserService)
        {
            // Because the method is async, a null service surfaces as an ArgumentNullException on
            // the returned task rather than at the call site, and it does so before any job is
            // touched.
            if (currentUserService == null)
                throw new ArgumentNullException("currentUserService");
            
            // Every user-specific filter below is built from the object returned here; nothing
            // re-reads the user later.
            var loggedInUser = await currentUserService.GetCurrentLoggedInUser();

            // Captured once so the large interpolated strings can reuse it; enumeratorId is what
            // the survey, answer and option-answer queries compare against ava_enumeratorid.
            var enumeratorId = loggedInUser.EnumeratorId;
            // The role is compared with one fixed option value. Only an exact match sets
            // roleIsBackchecker, and any other value takes the non-backchecker path for the
            // question query, the answer query and the survey cleanup below.
            var roleIsBackchecker = loggedInUser.TradeCensusRole == 431830001;

            // The list building itself is synchronous; running it through StartNew and awaiting it
            // means the caller resumes only once context.Jobs holds the full set, or once the task
            // has failed.
            await Task.Factory.StartNew(() =>
            {
                // Guards against double registration: if any job is already queued, nothing is
                // added. Calling RegisterJobs twice therefore leaves the first job list, together
                // with the user values baked into it, in place.
                if (context.Jobs.Any())
                    return;

                // General
                context.Jobs.Add(new UpdateJob());
                // BusinessUnit here, and TradeCensusTerritory below, go straight into context.Jobs
                // right after UpdateJob. As a result they sit ahead of every batch in the list.
                context.Jobs.Add(new TableSyncJob<BusinessUnit>());

                // This batch is created now but is only appended to context.Jobs near the end,
                // after the directly added jobs.
                var accomplishmentBatch = new Batch();
                // Keeps active accomplishments (statecode 0) where the user is either the external
                // or the internal user; the same loggedInUser.Id is written into both conditions
                // of the inner or-filter.
                accomplishmentBatch.Jobs.Add(new FetchXmlJob<Accomplishment>
                {
                    FetchXml =
                        $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_accomplishment""><attribute name=""ava_name"" /><attribute name=""createdon"" /><attribute name=""ava_accomplishmentid"" /><attribute name=""ava_tradecensusterritoryid"" /><attribute name=""ava_totalsubmittedsurveys"" /><attribute name=""ava_totalrejectedsurveys"" /><attribute name=""ava_totalapprovedsurveys"" /><attribute name=""modifiedon"" /><attribute name=""ava_internaluser"" /><attribute name=""ava_externaluser"" /><attribute name=""ava_coverageratio"" /><order attribute=""ava_name"" descending=""false"" /><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""0"" /><filter type=""or""><condition attribute=""ava_externaluser"" operator=""eq"" value=""{loggedInUser.Id}""/><condition attribute=""ava_internaluser"" operator=""eq"" value=""{loggedInUser.Id}"" /></filter></filter></entity></fetch>"
                });

                // Syncs only the user's own territory, using an OData-style equality filter on
                // hsem_tradecensusterritoryid. TradeCensusTerritoryId is read through .Value, so a
                // user without a territory id throws InvalidOperationException inside the task.
                // That exception reaches the caller after UpdateJob and the BusinessUnit job have
                // already been added.
                context.Jobs.Add(new TableSyncJob<TradeCensusTerritory>
                {
                    Filter = $"hsem_tradecensusterritoryid eq {loggedInUser.TradeCensusTerritoryId.Value}"
                });

                // Surveys
                var batch = new Batch();
                // The survey batch opens with a full sync of templates. The query jobs that follow
                // restrict surveys, questions, options and option answers through link-entity
                // conditions on the template's statecode.
                batch.Jobs.Add(new EntitySyncJob<TradeCensusSurveyTemplate>());

                // An outer or-filter fetches two groups in one query: surveys still in
                // SurveyStatus.NotSubmitted that belong to this enumerator, and surveys whose
                // back-check status is Assigned with the user as internal or external
                // back-checker. Both groups are also limited by the linked template's statecode,
                // and the template's validity start and end are returned under the link alias.
                // Inside this interpolated string, {0} is the integer literal 0, so it renders as
                // value="0".
                batch.Jobs.Add(new EntityFetchXmlJob<Survey>
                {
                    FetchXml =
                        $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_questionnaire""><attribute name=""ava_name"" /><attribute name=""createdon"" /><attribute name=""ava_questionnaireid"" /><attribute name=""ava_tctemplateid"" /><attribute name=""ava_surveyid"" /><attribute name=""statuscode"" /><attribute name=""statecode"" /><attribute name=""ava_resubmissioncounter"" /><attribute name=""ava_remarks"" /><attribute name=""ava_date"" /><attribute name=""ava_completed"" /><attribute name=""ava_accountid"" /><attribute name=""ava_latitude"" /><attribute name=""ava_longitude"" /><attribute name=""ava_latitudeoverride"" /><attribute name=""ava_longitudeoverride"" /><attribute name=""ava_enumeratorid"" /><attribute name=""ava_backcheckerid"" /><attribute name=""ava_leadid"" /><attribute name=""ava_tcterritoryid"" /><attribute name=""ava_backcheckstatus"" /><attribute name=""ava_internalbackchecker"" /><attribute name=""ava_externalbackchecker"" /><order attribute=""ava_name"" descending=""false"" /><filter type=""or""><filter type=""and""><condition attribute=""statuscode"" operator=""eq"" value=""{(int)SurveyStatus.NotSubmitted}"" /><condition attribute=""ava_enumeratorid"" operator=""eq"" value=""{enumeratorId}"" /></filter><filter type=""and""><condition attribute=""ava_backcheckstatus"" operator=""eq"" value=""{(int)BackCheckStatus.Assigned}"" /><filter type=""or""><condition attribute=""ava_internalbackchecker"" operator=""eq"" value=""{loggedInUser.Id}"" /><condition attribute=""ava_externalbackchecker"" operator=""eq"" value=""{loggedInUser.Id}"" /></filter></filter></filter><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""a_87b1faaf6af5e311a2abd89d67630dbc""><attribute name=""ava_validitystart"" /><attribute name=""ava_validityend"" /><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{0}"" /></filter></link-entity></entity></fetch>"
                });

                // The role decides which questions and answers are pulled. Both branches request
                // identical attribute lists and differ only in their filters.
                if (!roleIsBackchecker)
                {
                    // Enumerator path: every question whose template is State.Active, with no
                    // back-check flag condition.
                    batch.Jobs.Add(new FetchXmlJob<SurveyQuestion>
                    {
                        FetchXml =
                            $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_question""><attribute name=""ava_questionid"" /><attribute name=""ava_question"" /><attribute name=""createdon"" /><attribute name=""ava_typeofanswer"" /><attribute name=""ava_tctemplateid"" /><attribute name=""statecode"" /><attribute name=""ava_index"" /><attribute name=""ava_categoryid"" /><attribute name=""ava_ismandatory"" /><attribute name=""ava_forbackchecking"" /><attribute name=""ava_firstbackchecking"" /><attribute name=""ava_showforquestionoption"" /><attribute name=""ava_precedingquestionid"" /><attribute name=""ava_parentquestionid"" /><attribute name=""ava_questionvisibility"" /><attribute name=""ava_fieldid"" /><attribute name=""ava_canhavemultipleanswers"" /><order attribute=""ava_question"" descending=""false"" /><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""ad""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></entity></fetch>"
                    });

                    // Answers are reached through their survey. Only surveys still NotSubmitted,
                    // owned by enumeratorId and on an active template contribute answers.
                    batch.Jobs.Add(new EntityFetchXmlJob<SurveyQuestionAnswer>
                    {
                        FetchXml =
                            $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_answer""><attribute name=""ava_answerid"" /><attribute name=""ava_questionnaireid"" /><attribute name=""ava_questionid"" /><attribute name=""ava_questionoptionid"" /><attribute name=""ava_index"" /><attribute name=""ava_name"" /><attribute name=""ava_typeofanswer"" /><attribute name=""ava_intvalue"" /><attribute name=""ava_decimalvalue"" /><attribute name=""ava_boolvalue"" /><attribute name=""ava_datevalue"" /><attribute name=""ava_yesnoornavalue"" /><attribute name=""ava_freetextvalue"" /><attribute name=""ava_longnumbers"" /><attribute name=""ava_stringvalue"" /><attribute name=""ava_moneyvalue"" /><attribute name=""ava_enumeratorid"" /><attribute name=""ava_picturevalue"" /><attribute name=""ava_answeredby"" /><attribute name=""createdon"" /><order attribute=""ava_name"" descending=""false"" /><link-entity name=""ava_questionnaire"" from=""ava_questionnaireid"" to=""ava_questionnaireid"" alias=""aa""><filter type=""and""><condition attribute=""statuscode"" operator=""eq"" value=""{(int)SurveyStatus.NotSubmitted}"" /><condition attribute=""ava_enumeratorid"" operator=""eq"" value=""{enumeratorId}"" /></filter><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""ab""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></link-entity></entity></fetch>"
                        
                    });
                }
                else
                {
                    // Back-checker path: the same question attributes, narrowed by an or-filter to
                    // questions flagged ava_firstbackchecking or ava_forbackchecking.
                    batch.Jobs.Add(new FetchXmlJob<SurveyQuestion>
                    {
                        FetchXml =
                            $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_question""><attribute name=""ava_questionid"" /><attribute name=""ava_question"" /><attribute name=""createdon"" /><attribute name=""ava_typeofanswer"" /><attribute name=""ava_tctemplateid"" /><attribute name=""statecode"" /><attribute name=""ava_index"" /><attribute name=""ava_categoryid"" /><attribute name=""ava_ismandatory"" /><attribute name=""ava_forbackchecking"" /><attribute name=""ava_firstbackchecking"" /><attribute name=""ava_showforquestionoption"" /><attribute name=""ava_precedingquestionid"" /><attribute name=""ava_parentquestionid"" /><attribute name=""ava_questionvisibility"" /><attribute name=""ava_fieldid"" /><attribute name=""ava_canhavemultipleanswers"" /><order attribute=""ava_question"" descending=""false"" /><filter type=""or""><condition attribute=""ava_firstbackchecking"" operator=""eq"" value=""true"" /><condition attribute=""ava_forbackchecking"" operator=""eq"" value=""true"" /></filter><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""ad""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></entity></fetch>"
                    });

                    // Answers come from surveys assigned to this user for back-checking through
                    // either back-checker field, on an active template. A second link keeps only
                    // answers whose question has ava_firstbackchecking set, so answers to
                    // questions flagged only ava_forbackchecking are not fetched here.
                    batch.Jobs.Add(new EntityFetchXmlJob<SurveyQuestionAnswer>
                    {
                        FetchXml =
                            $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_answer""><attribute name=""ava_answerid"" /><attribute name=""ava_questionnaireid"" /><attribute name=""ava_questionid"" /><attribute name=""ava_questionoptionid"" /><attribute name=""ava_index"" /><attribute name=""ava_name"" /><attribute name=""ava_typeofanswer"" /><attribute name=""ava_intvalue"" /><attribute name=""ava_decimalvalue"" /><attribute name=""ava_boolvalue"" /><attribute name=""ava_datevalue"" /><attribute name=""ava_yesnoornavalue"" /><attribute name=""ava_freetextvalue"" /><attribute name=""ava_longnumbers"" /><attribute name=""ava_stringvalue"" /><attribute name=""ava_moneyvalue"" /><attribute name=""ava_enumeratorid"" /><attribute name=""ava_picturevalue"" /><attribute name=""ava_answeredby"" /><attribute name=""createdon"" /><order attribute=""ava_name"" descending=""false"" /><link-entity name=""ava_questionnaire"" from=""ava_questionnaireid"" to=""ava_questionnaireid"" alias=""aa""><filter type=""and""><condition attribute=""ava_backcheckstatus"" operator=""eq"" value=""{(int)BackCheckStatus.Assigned}"" /><filter type=""or""><condition attribute=""ava_externalbackchecker"" operator=""eq"" value=""{loggedInUser.Id}"" /><condition attribute=""ava_internalbackchecker"" operator=""eq"" value=""{loggedInUser.Id}"" /></filter></filter><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""ab""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></link-entity><link-entity name=""ava_question"" from=""ava_questionid"" to=""ava_questionid"" alias=""ad""><filter type=""and""><condition attribute=""ava_firstbackchecking"" operator=""eq"" value=""true"" /></filter></link-entity></entity></fetch>"
                    });
                }

                // Fetched for both roles: active options whose question belongs to an active
                // template. No user condition is applied, so this option set depends on neither
                // enumeratorId nor role.
                batch.Jobs.Add(new FetchXmlJob<SurveyQuestionOption>
                {
                    FetchXml =
                        $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_questionoption""><attribute name=""ava_questionoptionid"" /><attribute name=""ava_name"" /><attribute name=""ava_value"" /><attribute name=""ava_questionid"" /><attribute name=""ava_dependentquestionid"" /><order attribute=""ava_name"" descending=""false"" /><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter><link-entity name=""ava_question"" from=""ava_questionid"" to=""ava_questionid"" alias=""aq""><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""ar""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></link-entity></entity></fetch>"
                });

                // Option selections are joined along two paths: through the option and its
                // question to an active template, and through the answer to its survey, which must
                // carry this enumeratorId. The query does not branch on role, so for every user it
                // matches only surveys whose ava_enumeratorid equals their own EnumeratorId.
                batch.Jobs.Add(new EntityFetchXmlJob<QuestionOptionAnswer>
                {
                    FetchXml =
                        $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""ava_answerquestionoption""><attribute name=""ava_answerquestionoptionid"" /><attribute name=""createdon"" /><attribute name=""ava_questionoptionid"" /><attribute name=""statuscode"" /><attribute name=""statecode"" /><attribute name=""ava_answerid"" /><order attribute=""createdon"" descending=""false"" /><link-entity name=""ava_questionoption"" from=""ava_questionoptionid"" to=""ava_questionoptionid"" alias=""bk""><link-entity name=""ava_question"" from=""ava_questionid"" to=""ava_questionid"" alias=""bl""><link-entity name=""ava_tctemplate"" from=""ava_tctemplateid"" to=""ava_tctemplateid"" alias=""bm""><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""{(int)State.Active}"" /></filter></link-entity></link-entity></link-entity><link-entity name=""ava_answer"" from=""ava_answerid"" to=""ava_answerid"" alias=""bn""><link-entity name=""ava_questionnaire"" from=""ava_questionnaireid"" to=""ava_questionnaireid"" alias=""bo""><filter type=""and""><condition attribute=""ava_enumeratorid"" operator=""eq"" value=""{enumeratorId}"" /></filter></link-entity></link-entity></entity></fetch>"
                });

                // Cleanups
                batch.Jobs.Add(new CleanUpJob<TradeCensusSurveyTemplate>
                {
                    Filter = () => "StateCode = 1"
                });

                // The cleanup jobs sit in the same batch after the fetch jobs. Each Filter is a
                // delegate returning a condition written in model property names (StateCode,
                // StatusCode), not in the server attribute names used by the FetchXML. No Survey
                // cleanup is registered for back-checkers.
                if (!roleIsBackchecker)
                {
                    // Matches a single fixed StatusCode value, written as a literal rather than
                    // through SurveyStatus.
                    batch.Jobs.Add(new CleanUpJob<Survey>
                    {
                        Filter = () => "StatusCode = 915240000"
                    });
                }

                // Questions are matched on StateCode = 1, the same condition as the template
                // cleanup.
                batch.Jobs.Add(new CleanUpJob<SurveyQuestion>
                {
                    Filter = () => "StateCode = 1"
                });

                // Answers, unlike templates and questions, are matched on StatusCode rather than
                // StateCode, with the value 1.
                batch.Jobs.Add(new CleanUpJob<SurveyQuestionAnswer>
                {
                    Filter = () => "StatusCode = 1"
                });

                // Outlets
                var outletBatch = new Batch();
                // Outlets are leads of the TcProspect type whose status is Qualified or Open (an
                // in-condition holding two value elements) and whose territory is the user's own;
                // results are ordered by fullname, descending. The territory id goes through
                // ToString("B"), which for a Guid yields the form wrapped in braces, and .Value
                // again throws if the id is null.
                outletBatch.Jobs.Add(new FetchXmlJob<Prospect>
                {
                    FetchXml =
                        $@"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""lead""><attribute name=""fullname"" /><attribute name=""companyname"" /><attribute name=""address1_postalcode"" /><attribute name=""address1_line1"" /><attribute name=""emailaddress1"" /><attribute name=""address1_country"" /><attribute name=""address1_city"" /><attribute name=""mobilephone"" /><attribute name=""telephone1"" /><attribute name=""leadid"" /><attribute name=""hsem_vatnumber"" /><attribute name=""hsem_tcterritoryid"" /><attribute name=""statuscode"" /><attribute name=""statecode"" /><attribute name=""hsem_openinghourhour"" /><attribute name=""hsem_openinghourminutes"" /><attribute name=""lastname"" /><attribute name=""firstname"" /><attribute name=""companyname"" /><attribute name=""hsem_closinghourhour"" /><attribute name=""hsem_closinghourminutes"" /><attribute name=""address1_longitude"" /><attribute name=""address1_latitude"" /><order attribute=""fullname"" descending=""true"" /><filter type=""and""><condition attribute=""statuscode"" operator=""in""><value>{(int)AccountStatus.Qualified}</value><value>{(int)AccountStatus.Open}</value></condition><condition attribute=""hsem_prospecttype"" operator=""eq"" value=""{(int)ProspectType.TcProspect}"" /><condition attribute=""hsem_tcterritoryid"" operator=""eq"" uitype=""hsem_tradecensusterritory"" value=""{loggedInUser.TradeCensusTerritoryId.Value.ToString("B")}"" /></filter></entity></fetch>"
                });

                // Field metadata
                var fieldMetadataBatch = new Batch();
                // A plain verbatim string, not interpolated, so it carries no user data. It
                // selects active field records (statecode 0) that belong to the entity definition
                // whose logical name is lead, the same entity the outlet query reads.
                fieldMetadataBatch.Jobs.Add(new FetchXmlJob<Field>
                {
                    FetchXml =
                        @"<fetch version=""1.0"" output-format=""xml-platform"" mapping=""logical"" distinct=""false""><entity name=""aem_field""><attribute name=""aem_displayname"" /><attribute name=""aem_typeoffield"" /><attribute name=""aem_logicalname"" /><attribute name=""aem_fieldid"" /><order attribute=""aem_displayname"" descending=""false"" /><filter type=""and""><condition attribute=""statecode"" operator=""eq"" value=""0"" /></filter><link-entity name=""aem_entity"" from=""aem_entityid"" to=""aem_entityid"" alias=""ah""><filter type=""and""><condition attribute=""aem_logicalname"" operator=""eq"" value=""lead"" /></filter></link-entity></entity></fetch>"
                });

                // The batches are appended only now, in this order: accomplishments, field
                // metadata, outlets, then surveys. That places them all after UpdateJob and the
                // two table sync jobs in context.Jobs.
                context.Jobs.Add(accomplishmentBatch);
                context.Jobs.Add(fieldMetadataBatch);
                context.Jobs.Add(outletBatch);
                // The survey batch, which holds both its fetch jobs and its cleanup jobs, is added
                // last. If anything above throws, for example on a null territory id, none of the
                // four batches reaches the list.
                context.Jobs.Add(batch);
            });


        }

        /// <summary>
        /// Creates the local SQLite tables for the twelve listed model types in a single call
        /// through the platform's database connection. Columns and keys come from each model
        /// class's properties and sqlite-net attributes.
        /// </summary>
        public static async Task RegisterTables(this ISynchronizationContext context)
        {
            // Only types in this array get a table. ImageData, PictureSyncItem and DbUpdate appear
            // here but have no Mapper registration or job in this class.
            var tables = new[]
            {
                typeof (Survey),
                typeof (SurveyQuestion),
                typeof (TradeCensusSurveyTemplate),
                typeof (SurveyQuestionAnswer),
                typeof (ImageData),
                typeof (TradeCensusTerritory),
                typeof (Prospect),
                typeof(Field),
                typeof(Accomplishment),
                typeof (QuestionOptionAnswer),
                typeof (PictureSyncItem),
                typeof(DbUpdate)
            };

            // CreateFlags.None adds no implicit primary-key or index flags, so keys come from
            // attributes on the models. sqlite-net creates each missing table and, for an existing
            // one, adds columns for new properties without dropping rows, so repeated calls are
            // harmless.
            await context.Platform.DatabaseConnection.CreateTablesAsync(CreateFlags.None, tables);
        }

        /// <summary>
        /// Registers one Mapping per model type in the static Mapper. Each Mapping gives the server
        /// collection (entity set) name and a dictionary from model property name to server
        /// attribute name, and it may add read-only attributes, child collections and associations.
        /// The registrations live in Mapper itself, not on context.
        /// </summary>
        public static async Task RegisterTypes(this ISynchronizationContext context)
        {
            // All registrations run as one awaited task, and none of them depends on the logged-in
            // user.
            await Task.Factory.StartNew(() =>
            {
                // BusinessUnit has no lookup properties, so its mapping consists of attributes
                // only.
                Mapper.RegisterType<BusinessUnit>(new Mapping()
                {
                    Collection = "businessunits",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "businessunitid" },
                        { "Name", "name" },
                        { "SharePointUrl", "hsem_sharepointurl" },
                        { "UseBusinessUnitNameForSharePointLibrary", "hsem_usenameinsharepoint" }
                    }
                });

                // ValidFrom and ValidTo map to the same validity attributes that the survey query
                // reads through its template link.
                Mapper.RegisterType<TradeCensusSurveyTemplate>(new Mapping()
                {
                    Collection = "ava_tctemplates",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_tctemplateid" },
                        { "Name", "ava_name" },
                        { "ValidFrom", "ava_validitystart" },
                        { "ValidTo", "ava_validityend" },
                        { "StateCode", "statecode" },
                        { "RequiresGeolocation", "ava_geolocationrequired" }
                    }
                });

                // Lookup columns use the "_name_value" form of the server attribute. An
                // Associations tuple pairs such a property with the bare lookup name and the
                // target model type, here ProspectFieldId with Field. TemplateId,
                // ShowForSelectedOption, PrecedingQuestionId and ParentQuestionId appear in
                // Attributes but have no Associations entry.
                Mapper.RegisterType<SurveyQuestion>(new Mapping()
                {
                    Collection = "ava_questions",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_questionid" },
                        { "Index", "ava_index" },
                        { "AnswerType", "ava_typeofanswer" },
                        { "QuestionText", "ava_question1" },
                        { "TemplateId", "_ava_tctemplateid_value" },
                        { "StateCode", "statecode" },
                        { "IsMandatory", "ava_ismandatory" },
                        { "IsForBackChecking", "ava_forbackchecking" },
                        { "FirstBackChecking", "ava_firstbackchecking" },
                        { "ShowForSelectedOption", "_ava_showforquestionoption_value" },
                        { "PrecedingQuestionId", "_ava_precedingquestionid_value" },
                        { "ParentQuestionId", "_ava_parentquestionid_value" },
                        { "QuestionVisibility", "ava_questionvisibility" },
                        { "ProspectFieldId", "_ava_fieldid_value" },
                        { "CanHaveMultipleAnswers", "ava_canhavemultipleanswers" }
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        Tuple.Create("ProspectFieldId", "ava_fieldid", typeof (Field))
                    }
                });

                // Both question references use the "_value" lookup form and have no Associations
                // entry.
                Mapper.RegisterType<SurveyQuestionOption>(new Mapping()
                {
                    Collection = "ava_questionoptions",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_questionoptionid" },
                        { "Name", "ava_name" },
                        { "Value", "ava_value" },
                        { "SurveyQuestionId", "_ava_questionid_value" },
                        { "DependentSurveyQuestionId", "_ava_dependentquestionid_value" }
                    }
                });

                // Collections ties the Answers property to the ava_questionnaire_ava_answer
                // relationship, and Associations link six lookup properties to their target types.
                // InternalBackChecker and ExternalBackChecker point to two different types, User
                // and ExternalUser, matching the two back-checker conditions in the survey
                // queries. Username maps to ava_enumeratorid, the attribute those queries compare
                // with enumeratorId.
                Mapper.RegisterType<Survey>(new Mapping()
                {
                    Collection = "ava_questionnaires",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_questionnaireid" },
                        { "Name", "ava_name" },
                        { "TemplateId", "_ava_tctemplateid_value" },
                        { "VisitId", "_ava_appointmentid_value" },
                        { "CompletionDate", "ava_date" },
                        { "InternalBackChecker", "_ava_internalbackchecker_value" },
                        { "ExternalBackChecker", "_ava_externalbackchecker_value" },
                        { "BackCheckStatus", "ava_backcheckstatus" },
                        { "OutletId", "_ava_accountid_value" },
                        { "Completed", "ava_completed" },
                        { "SurveyId", "ava_surveyid" },
                        { "ResubmissionCounter", "ava_resubmissioncounter" },
                        { "StateCode", "statecode" },
                        { "StatusCode", "statuscode" },
                        { "Comments", "ava_remarks" },
                        { "CreatedOn", "createdon" },
                        { "GeoLatitude", "ava_latitude" },
                        { "GeoLongitude", "ava_longitude" },
                        { "LatitudeOverride", "ava_latitudeoverride" },
                        { "LongitudeOverride", "ava_longitudeoverride" },
                        { "Username", "ava_enumeratorid" },
                        { "BackCheckerUsername", "ava_backcheckerid" },
                        { "TradeCensusTerritoryId", "_ava_tcterritoryid_value" },
                        { "AccomplishmentId", "_ava_accomplishmentid_value" },
                        { "ProspectId", "_ava_leadid_value" }
                    },
                    Collections = new Dictionary<string, string>
                    {
                        // Collection name, navigation property name
                        {"Answers", "ava_questionnaire_ava_answer" }
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        // Navigation Property Name, Collection Name, Type
                        Tuple.Create("TemplateId", "ava_tctemplateid", typeof(TradeCensusSurveyTemplate)),
                        Tuple.Create("TradeCensusTerritoryId", "ava_tcterritoryid", typeof(TradeCensusTerritory)),
                        Tuple.Create("AccomplishmentId", "ava_accomplishmentid", typeof(Accomplishment)),
                        Tuple.Create("ProspectId", "ava_leadid", typeof(Prospect)),
                        Tuple.Create("InternalBackChecker", "ava_internalbackchecker", typeof(User)),
                        Tuple.Create("ExternalBackChecker", "ava_externalbackchecker", typeof(ExternalUser))
                    }
                });

                // Each kind of answer value has its own attribute (integer, decimal, boolean,
                // date, yes/no/NA, free text, long numbers, string, money and picture), mirroring
                // the attribute list in the answer queries. Three lookups are associated: survey,
                // question and question option.
                Mapper.RegisterType<SurveyQuestionAnswer>(new Mapping()
                {
                    Collection = "ava_answers",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_answerid" },
                        { "SurveyId", "_ava_questionnaireid_value" },
                        { "QuestionId", "_ava_questionid_value" },
                        { "QuestionOptionId", "_ava_questionoptionid_value" },
                        { "Index", "ava_index" },
                        { "Name", "ava_name" },
                        { "AnswerType", "ava_typeofanswer" },
                        { "IntegerAnswer", "ava_intvalue" },
                        { "DecimalAnswer", "ava_decimalvalue" },
                        { "BooleanAnswer", "ava_boolvalue" },
                        { "DateTimeAnswer", "ava_datevalue" },
                        { "YesNoNAAnswer", "ava_yesnoornavalue" },
                        { "FreeTextAnswer", "ava_freetextvalue" },
                        { "LongNumbersAnswer", "ava_longnumbers" },
                        { "StringValue", "ava_stringvalue" },
                        { "CurrencyAnswer", "ava_moneyvalue" },
                        { "Username", "ava_enumeratorid" },
                        { "SharePointUri", "ava_picturevalue" },
                        { "AnsweredBy", "ava_answeredby" },
                        { "CreatedOn", "createdon" }
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        // Navigation Property Name, Collection Name, Type
                        Tuple.Create("SurveyId", "ava_questionnaireid", typeof(Survey)),
                        Tuple.Create("QuestionId", "ava_questionid", typeof(SurveyQuestion)),
                        Tuple.Create("QuestionOptionId", "ava_questionoptionid", typeof(SurveyQuestionOption))
                    }
                });

                // TradeCensusRole maps to hsem_tradecensusrole, and a property of the same name on
                // the logged-in user drives the role check in RegisterJobs. ManagerId is listed
                // under ReadOnlyAttributes, apart from Attributes.
                Mapper.RegisterType<User>(new Mapping()
                {
                    Collection = "systemusers",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "systemuserid" },
                        { "FullName", "fullname" },
                        { "Points", "hsem_points" },
                        { "Level", "hsem_level" },
                        { "TradeCensusRole", "hsem_tradecensusrole" }
                    },
                    ReadOnlyAttributes = new Dictionary<string, string>
                    {
                        { "ManagerId", "_parentsystemuserid_value"}
                    }
                });

                // Only the id and name are mapped; the territory job in RegisterJobs filters on
                // this same id attribute.
                Mapper.RegisterType<TradeCensusTerritory>(new Mapping()
                {
                    Collection = "hsem_tradecensusterritories",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "hsem_tradecensusterritoryid" },
                        { "Name", "hsem_name" },
                    }
                });

                // Carries only an id and the same role attribute as User. It is the target type of
                // the external back-checker and external user associations.
                Mapper.RegisterType<ExternalUser>(new Mapping()
                {
                    Collection = "hsem_externalusers",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "hsem_externaluserid" },
                        { "TradeCensusRole", "hsem_tradecensusrole" }
                    }
                });

                // The three survey totals are kept under ReadOnlyAttributes and match the
                // ava_total... attributes requested by the accomplishment query. The territory,
                // external user and internal user lookups are associated with
                // TradeCensusTerritory, ExternalUser and User.
                Mapper.RegisterType<Accomplishment>(new Mapping
                {
                    Collection = "ava_accomplishments",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_accomplishmentid" },
                        { "Name", "ava_name" },
                        { "TerritoryId", "_ava_tradecensusterritoryid_value" },
                        { "CoverageRatio", "ava_coverageratio" },
                        { "ExternalUserId", "_ava_externaluser_value" },
                        { "InternalUserId", "_ava_internaluser_value" },
                    },
                    ReadOnlyAttributes = new Dictionary<string, string>
                    {
                        { "ApprovedSurveysCount", "ava_totalapprovedsurveys" },
                        { "RejectedSurveysCount", "ava_totalrejectedsurveys" },
                        { "SubmittedSurveysCount", "ava_totalsubmittedsurveys" },
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        Tuple.Create("TerritoryId", "ava_tradecensusterritoryid", typeof (TradeCensusTerritory)),
                        Tuple.Create("ExternalUserId", "ava_externaluser", typeof (ExternalUser)),
                        Tuple.Create("InternalUserId", "ava_internaluser", typeof (User))
                    }
                });

                // Prospects are the lead records fetched by the outlet query. Name maps to
                // companyname and Region to address1_country. Opening and closing times are split
                // into separate hour and minute attributes, four in all, and the territory lookup
                // is the only association.
                Mapper.RegisterType<Prospect>(new Mapping
                {
                    Collection = "leads",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "leadid" },
                        { "Name", "companyname" },
                        { "StateCode", "statecode" },
                        { "StatusCode", "statuscode" },
                        { "TradeCensusTerritoryId", "_hsem_tcterritoryid_value" },
                        { "Street", "address1_line1" },
                        { "PostalCode", "address1_postalcode" },
                        { "City", "address1_city" },
                        { "Region", "address1_country" },
                        { "Latitude", "address1_latitude" },
                        { "Longitude", "address1_longitude" },
                        { "FirstName", "firstname" },
                        { "LastName", "lastname" },
                        { "BusinessPhone", "telephone1" },
                        { "MobilePhone", "mobilephone" },
                        { "EmailAddress", "emailaddress1" },
// ReSharper disable once StringLiteralTypo
                        { "VatNumber", "hsem_vatnumber" },
                        { "OpeningHour", "hsem_openinghourhour" },
                        { "ClosingHour", "hsem_closinghourhour" },
                        { "OpeningHourMinutes", "hsem_openinghourminutes" },
                        { "ClosingHourMinutes", "hsem_closinghourminutes" }
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        Tuple.Create("TradeCensusTerritoryId", "hsem_tcterritoryid", typeof (TradeCensusTerritory)),
                    }
                });

                // Unlike every other mapping here, Field has no "Id" entry; its key is exposed as
                // FieldId, read from aem_fieldid.
                Mapper.RegisterType<Field>(new Mapping
                {
                    Collection = "aem_fields",
                    Attributes = new Dictionary<string, string>
                    {
                        { "DisplayName", "aem_displayname" },
                        { "LogicalName", "aem_logicalname" },
                        { "FieldType", "aem_typeoffield" },
                        { "FieldId", "aem_fieldid" }
                    }
                });

                // Joins one SurveyQuestionAnswer (AnswerId) to one SurveyQuestionOption
                // (QuestionOptionId), with both lookups associated. CreatedOn is the attribute by
                // which the option-answer query orders its results.
                Mapper.RegisterType<QuestionOptionAnswer>(new Mapping
                {
                    Collection = "ava_answerquestionoptions",
                    Attributes = new Dictionary<string, string>
                    {
                        { "Id", "ava_answerquestionoptionid" },
                        { "QuestionOptionId", "_ava_questionoptionid_value" },
                        { "AnswerId", "_ava_answerid_value" },
                        { "CreatedOn", "createdon" }
                    },
                    Associations = new List<Tuple<string, string, Type>>
                    {
                        // Navigation Property Name, Collection Name, Type
                        Tuple.Create("QuestionOptionId", "ava_questionoptionid", typeof (SurveyQuestionOption)),
                        Tuple.Create("AnswerId", "ava_answerid", typeof (SurveyQuestionAnswer))
                    }
                });
            });
        }
    }
}

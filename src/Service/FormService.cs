/*
 * Manages form definitions held as two linked kinds of record: a per-terminal form row (PC or
 * mobile) and versioned setting rows keyed by the PC form id and a version number, where version 0
 * is the development copy ("develop") and positive numbers are published versions. Reads go
 * through GetData or GetDataByVer, which choose a setting row, overlay its fields onto the form
 * row in ConvertToFormData, and cache non-development results for fifteen minutes. Writes (create,
 * update, publish, checkout, online, import) edit setting rows and copy setting fields back onto
 * the form rows. A PC form and its mobile sibling share one setting id, so moving between them
 * goes through GetFormIdBySettingId. The class also wraps permission checks, data-source record
 * calls, and adds the root group number to ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MelvoZa.Common.Cache;
using MelvoZa.Common.Cache.CacheDependency;
using MelvoZa.Dto.Org;
using static MelvoZa.Form.Core.Engine.Permission;
using MelvoZa.ESProvider.Log;
using MelvoZa.Form.Common;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Form.Core.Helper;
using Newtonsoft.Json;
using MelvoZa.ESProvider.Dto;
using AutoMapper;
using MelvoZa.Form.Core.Engine;
using Newtonsoft.Json.Linq;
using MelvoZa.PermCtrl;
using MelvoZa.Form.DbProvider.DBHelper;
using MelvoZa.Package.Log;
using MelvoZa.Common.Helpers;
using System.ComponentModel;
using System.Collections;

namespace MelvoZa.Form.Core.Service
{
    using Mapper = AutoMapper.Mapper;
    /// <summary>
    /// 表单服务，继承<see cref="MelvoZa.Form.IApi.IFormService"/>，定义表单变更的接口
    /// </summary>
    public class FormService : IFormService
    {
        /// <summary>
        /// Static, so every FormService instance in the process shares it; GetDataByVer locks on it
        /// while checking for and creating a missing development setting row, which keeps two
        /// concurrent reads from both inserting one.
        /// </summary>
        private static object createDevelopVerLock = new object();
        /// <summary>
        /// Data access for form rows (one row per terminal per form), read and written by almost
        /// every method here.
        /// </summary>
        public IFormDao formDao { get; private set; }
        /// <summary>
        /// Its formSettingDao is used for some setting reads and writes, next to the private
        /// formSettingDao below.
        /// </summary>
        public IFormSettingService formSettingService { get; private set; }
        /// <summary>
        /// Data access for versioned setting rows; lookups by form id and version are against the
        /// PC form id, which is why mobile callers first resolve the PC id.
        /// </summary>
        private IFormSettingDao formSettingDao { get; set; }

        /// <summary>
        /// Group lookups feed FormGroup, GroupId and PublishStatus on form rows and the root group
        /// number used by FixInbizId.
        /// </summary>
        private IFormGroupDao formGroupDao { get; set; }
        /// <summary>
        /// Used by IsExist to compare form names after passing them through GetCultureLangValue.
        /// </summary>
        private Helper.LanguageHelper lanHelperService { get; set; }

        public IDatabaseSourceDao databaseSourceDao { get; set; }

        /// <summary>
        /// Each collaborator is obtained from ServiceHelper by its concrete type rather than passed
        /// in, so an instance can be built with no arguments.
        /// </summary>
        public FormService()
        {
            this.formDao = ServiceHelper.Service<FormDao>();
            this.formSettingDao = ServiceHelper.Service<FormSettingDao>();
            this.formGroupDao = ServiceHelper.Service<FormGroupDao>();
            this.formSettingService = ServiceHelper.Service<FormSettingService>();
            this.databaseSourceDao = ServiceHelper.Service<DatabaseSourceDao>();
            this.lanHelperService = ServiceHelper.Service<Helper.LanguageHelper>();
        }

        /// <summary>
        /// Returns the DAO's mapped column name for a property, or the property name itself when
        /// the map has no entry for it.
        /// </summary>
        public string MapColumn(string propertyName)
        {
            if (formDao.ColumnValues.ContainsKey(propertyName))
                return formDao.ColumnValues[propertyName];

            return propertyName;
        }

        // 以下是表单设计操作相关方法

        public FormDTO Get(MelvoZa.Dto.Org.UserInfo userInfo, string formId)
        {
            // The userInfo argument plays no part; the result is the same as Get(formId), or null
            // when no form row exists.
            FormData form = GetData(formId);
            if (form == null)
            {
                return null;
            }
            // Maps the overlaid form row, whose fields now come from its current setting row, to
            // the DTO.
            return Mapper.Map<FormData, FormDTO>(form);
        }

        public FormDTO Get(string formId)
        {
            FormData form = GetData(formId);
            if (form == null)
            {
                return null;
            }
            return Mapper.Map<FormData, FormDTO>(form);
        }

        public FormDTO GetByVer(MelvoZa.Dto.Org.UserInfo userInfo, string formId, string formVer)
        {
            // An empty version means "whatever version the form row currently points at", which is
            // what Get returns; GetDataByVer would do the same through GetData.
            if (string.IsNullOrEmpty(formVer))
            {
                return this.Get(formId);
            }

            FormData form = GetDataByVer(formId, formVer);
            if (form == null)
            {
                return null;
            }
            return Mapper.Map<FormData, FormDTO>(form);
        }


        public FormDTO GetByVer(string formId, string formVer)
        {
            // Same as the overload above without the user argument: empty version goes to Get,
            // otherwise the requested version is resolved by GetDataByVer.
            if (string.IsNullOrEmpty(formVer))
            {
                return this.Get(formId);
            }

            FormData form = GetDataByVer(formId, formVer);
            if (form == null)
            {
                return null;
            }
            return Mapper.Map<FormData, FormDTO>(form);
        }

        /// <summary>
        /// Writes a resource string onto the form row and onto two setting rows: the development
        /// setting (version 0) and the setting for the form's current version. Both cache entries
        /// are evicted so the next GetData or ConvertToFormData rereads the stored values.
        /// </summary>
        public void UpdateResourcesById(string formId, string resources)
        {
            FormData form = GetData(formId);
            if (null != form)
            {
                form.Resources = resources;
                formDao.Update(form);

                // Cache eviction failures are swallowed so that a cache problem does not undo the
                // impression of a completed update; the database writes above have already
                // happened.
                try
                {
                    // Key formats must match the ones built in GetData and ConvertToFormData, for
                    // example "FORMDATA-f1-2-Computer" and "FORMSETTINGDATA-s1-Computer"; a
                    // mismatch would leave the stale entry in place for up to fifteen minutes.
                    string cacheKeyForm = "FORMDATA-" + form.Id + "-" + form.FormVer.ToString() + "-" + form.PageType.ToString();
                    string cacheKeyFormSetting = "FORMSETTINGDATA-" + form.FormSettingId + "-" + form.PageType.ToString();

                    Utility.FormCacheManager.Remove(cacheKeyForm);
                    Utility.FormCacheManager.Remove(cacheKeyFormSetting);
                }
                catch
                {
                }
            }
            // Runs even when no form row was found, so the development setting of that form id
            // still receives the resources.
            FormSettingData developVersionFormSetting = formSettingDao.GetDataByFormIdAndFormVer(formId, 0);
            if (null != developVersionFormSetting)
            {
                developVersionFormSetting.Resources = resources;
                formSettingDao.Update(developVersionFormSetting);
            }
            // Without a form row the current version is unknown, so only the development setting
            // can be updated in that case.
            FormSettingData formSettingData = null == form ? null : formSettingDao.GetDataByFormIdAndFormVer(formId, form.FormVer);
            if (null != formSettingData)
            {
                formSettingData.Resources = resources;
                formSettingDao.Update(formSettingData);
            }
        }

        /// <summary>
        /// Returns the form overlaid with the setting row its FormSettingId points at. The form row
        /// is read from the DAO on every call; only the overlaid result is cached, and only for
        /// non-development versions, so version 0 edits show up on the next read.
        /// </summary>
        public FormData GetData(string formId)
        {
            // A missing form row returns null before any cache work.
            FormData formEntity = formDao.GetById(formId);
            if (null == formEntity)
            {
                return null;
            }

            string cacheKeyForm = "FORMDATA-";
            // The numeric version always yields a non-empty string, so the key depends on the id;
            // for id "f1", version 3 and a PC page the key is "FORMDATA-f1-3-Computer".
            if (!string.IsNullOrEmpty(formEntity.Id) && !string.IsNullOrEmpty(formEntity.FormVer.ToString()))
            {
                cacheKeyForm = "FORMDATA-" + formEntity.Id + "-" + formEntity.FormVer.ToString() + "-" + formEntity.PageType.ToString();
            }
            // On a hit the cached, already overlaid object replaces the freshly read row.
            FormData formData = (FormData)Utility.FormCacheManager.Get(cacheKeyForm);
            if (null == formData)
            {
                // Guarantees a setting row exists for PC forms (creating and persisting one when
                // missing) before the overlay reads it.
                FixedNoFormSettingData(formEntity);

                ConvertToFormData(formEntity);

                // ConvertToFormData may replace FormVer with the setting row's version, so the key
                // is rebuilt from the overlaid version; development data (version 0) is never put
                // in this cache.
                if (formEntity.FormVer.ToString() != "0")
                {
                    cacheKeyForm = "FORMDATA-" + formEntity.Id + "-" + formEntity.FormVer.ToString() + "-" + formEntity.PageType.ToString();
                    // The ContainsKey check keeps an entry added by a concurrent request from
                    // being overwritten.
                    if (!Utility.FormCacheManager.ContainsKey(cacheKeyForm))
                    {
                        Utility.FormCacheManager.Add(cacheKeyForm, formEntity, new ExpirationCacheDependency(TimeSpan.FromMinutes(15)));
                    }
                }
            }
            else
            {
                formEntity = formData;
            }
            // The returned object goes through TransExpV2 first, both on a hit and after a miss.
            return TransExpV2<FormData, FormData>.Trans(formEntity);
        }

        /// <summary>
        /// Resolves a specific version of a form. The version string is parsed: a positive number
        /// selects that published setting row, anything else (empty aside, e.g. "0" or a
        /// non-number) selects the development row, creating it if absent. Setting rows are keyed
        /// by the PC form id, so a mobile form first resolves its PC sibling through the shared
        /// setting id.
        /// </summary>
        public FormData GetDataByVer(string formId, string formVer)
        {
            FormData formEntity = formDao.GetById(formId);
            FormData formData = null;

            if (null == formEntity)
            {
                return null;
            }

            // Whitespace-only versions behave like empty ones and fall back to the form's current
            // version.
            if (string.IsNullOrWhiteSpace(formVer))
            {
                return GetData(formId);
            }

            string cacheKeyForm = "FORMDATA-";
            if (!string.IsNullOrEmpty(formEntity.Id) && !string.IsNullOrEmpty(formVer))
            {
                // The key uses the requested version text, so "3" gives "FORMDATA-f1-3-Computer",
                // the same key GetData stores for a form currently at version 3; the two methods
                // share entries.
                cacheKeyForm = "FORMDATA-" + formEntity.Id + "-" + formVer + "-" + formEntity.PageType.ToString();
            }
            formData = (FormData)Utility.FormCacheManager.Get(cacheKeyForm);
            if (null == formData)
            {
                formData = formEntity;
                // TryParse leaves 0 for text that is not a number, so "abc" or "0" both take the
                // development branch below.
                int iFormVer = 0;
                int.TryParse(formVer, out iFormVer);
                if (iFormVer > 0)//获取某一个版本
                {
                    string pcFormId = formId;
                    if (formData.PageType == PageType.Mobile)
                    {
                        pcFormId = this.GetPcFormIdBySettingId(formData.FormSettingId);
                    }
                    // When no setting exists for the requested version, FormSettingId is left as
                    // read from the row, so the caller gets the form's current version instead of
                    // an error.
                    string formSettingId = formSettingDao.GetIdByFormIdAndFormVer(pcFormId, iFormVer);
                    if (!string.IsNullOrEmpty(formSettingId))
                    {
                        formData.FormSettingId = formSettingId;
                    }
                }
                else //获取开发版本
                {
                    // The development row is looked up by the PC form id with version 0, whichever
                    // terminal was requested.
                    string pcFormId = formId;
                    if (formData.PageType == PageType.Mobile)
                    {
                        pcFormId = this.GetPcFormIdBySettingId(formData.FormSettingId);
                    }
                    string developSettingId = formSettingDao.GetIdByFormIdAndFormVer(pcFormId, 0);
                    if (string.IsNullOrEmpty(developSettingId))
                    {
                        // Double-checked creation: the unlocked lookup keeps the common case
                        // cheap, and the second lookup inside the lock stops a second request from
                        // inserting a duplicate development row after the first one finished. The
                        // lock only serializes threads within this process.
                        lock (createDevelopVerLock)
                        {
                            //double check
                            developSettingId = formSettingDao.GetIdByFormIdAndFormVer(pcFormId, 0);
                            if (string.IsNullOrEmpty(developSettingId))
                            {
                                //有些表单无formsetting
                                string devFormSettingId = CreateDevelopVerFormSetting(formData, pcFormId);
                                // CreateDevelopVerFormSetting clones the row's current setting as
                                // version 0 and returns its id, or returns an existing development
                                // id if one appeared meanwhile.
                                formData.FormSettingId = devFormSettingId;
                            }
                        }
                    }
                    else
                    {
                        // Points the row at the existing development setting so the overlay below
                        // shows development content.
                        formData.FormSettingId = developSettingId;
                    }
                }
                // Same two steps as GetData: make sure a setting exists for PC rows, then copy the
                // chosen setting's fields onto the row.
                FixedNoFormSettingData(formData);

                ConvertToFormData(formData);

                // After the overlay FormVer is the chosen setting's version; development results
                // (0) are not cached, so design-time reads always reflect the latest saved
                // development row.
                if (formData.FormVer.ToString() != "0")
                {
                    cacheKeyForm = "FORMDATA-" + formData.Id + "-" + formData.FormVer.ToString() + "-" + formData.PageType.ToString();
                    if (!Utility.FormCacheManager.ContainsKey(cacheKeyForm))
                    {
                        // Entries expire fifteen minutes after being added.
                        Utility.FormCacheManager.Add(cacheKeyForm, formData, new ExpirationCacheDependency(
                            TimeSpan.FromMinutes(15)));
                    }
                }
            }

            // The result passes through TransExpV2 before it is returned, as in GetData.
            return TransExpV2<FormData, FormData>.Trans(formData);
        }

        /// <summary>
        /// Shortcut that returns only the FormInfo part of the current version, or null for an
        /// unknown id.
        /// </summary>
        public FormInfo GetFormInfo(string formId)
        {
            FormDTO formDto = Get(formId);
            if (formDto != null)
                return formDto.FormInfo;

            return null;
        }

        /// <summary>
        /// Creates a new PC form at version 1 together with two setting rows: the published "v1"
        /// row and a development copy at version 0. Ids are given the root group suffix before
        /// anything is stored, and the final ids are written back into the DTO so the caller sees
        /// what was persisted.
        /// </summary>
        public FormInfo Create(FormDTO createFormDto)
        {
            // 1. 新增FormData 新版使用
            FormData formData = new FormData();
            // Id, CreateTime, FormSettingId, version and creator come from the DTO here because
            // FillFormData below does not set them.
            formData.Id = createFormDto.Id;
            formData.Remark = "pc";
            formData.CreateTime = createFormDto.CreateTime;
            formData.FormType = FormType.Custom; //1
            formData.FormSettingId = createFormDto.FormSettingId;
            formData.FormVer = 1;
            formData.VerRemark = "v1";
            formData.CreatorId = createFormDto.CreatorId;
            // FillFormData overwrites most fields from the DTO, including Remark and PageType, and
            // loads FormGroup from the DTO's GroupId; that group must exist because FormGroup.Id
            // is read right after.
            formData = FillFormData(createFormDto, formData);

            // FillFormData copied the DTO's Remark, which may be empty, so the "pc" default is
            // applied again.
            if (string.IsNullOrEmpty(formData.Remark))
            {
                formData.Remark = "pc";
            }
            // With root group number "G7" in an app-bound root group, id "f1" becomes "f1_G7"; an
            // id already containing an underscore is kept as is.
            formData.Id = FixInbizId(formData.GroupId, formData.Id);
            formData.FormSettingId = FixInbizId(formData.GroupId, formData.FormSettingId);
            // Written back so the caller, and anything later built from createFormDto, uses the
            // suffixed ids.
            createFormDto.Id = formData.Id;
            createFormDto.FormSettingId = formData.FormSettingId;
            if (null != createFormDto.FormInfo)
            {
                createFormDto.FormInfo.Id = formData.Id;
                createFormDto.FormInfo.FormSettingId = formData.FormSettingId;
            }
            // 2. 新增FormSettingData 新版使用
            FormSettingData formSettingData = new FormSettingData()
            {
                Id = formData.FormSettingId,
                FormId = formData.Id,
                FormVer = 1,
                VerRemark = "v1",
                PcContents = "{}",
                CreateId = createFormDto.CreatorId,
                CreateTime = createFormDto.CreateTime,
                UpdateId = createFormDto.CreatorId,
                UpdateTime = createFormDto.CreateTime
            };
            // Fills data-source, display and contents fields and builds the Controls JSON from the
            // DTO's FormInfo or from the form contents.
            formSettingData = FillFormSettingData(createFormDto, formData, formSettingData);

            // The development copy carries the same content as "v1" but gets its own suffixed GUID
            // id, version 0 and remark "develop", so later edits land on it while "v1" stays as
            // published.
            FormSettingData developFormSettingdata = TransExpV2<FormSettingData, FormSettingData>.Trans(formSettingData);
            developFormSettingdata.Id = FixInbizId(formData.GroupId, Guid.NewGuid().ToString());
            developFormSettingdata.FormVer = 0;
            developFormSettingdata.VerRemark = "develop";
            // Inserts run in the order form row, published setting, development setting; any
            // exception is logged with message and stack trace and then rethrown to the caller.
            try
            {
                // 3. 插入规则
                formDao.Insert(formData);
                formSettingDao.Insert(formSettingData);
                formSettingDao.Insert(developFormSettingdata);
            }
            catch (Exception ex)
            {
                LogManager.Error("FormService Create Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>"
                    + ex.StackTrace, null);
                throw ex;
            }

            // The "add form" operation log is written only after all three inserts succeeded.
            Created(formData);

            // The returned FormInfo is built from the form row, which already carries the suffixed
            // ids.
            return FormHelper.ConvertFormInfo(formData);
        }

        /// <summary>
        /// Same creation sequence as Create, but also hands back the development setting id through
        /// devFormSettingId.
        /// </summary>
        public FormInfo CreateByMaster_EDRMS(FormDTO createFormDto, out string devFormSettingId)
        {
            // The out value stays empty unless all inserts run, and it is only assigned after the
            // development row is inserted.
            devFormSettingId = "";
            // 1. 新增FormData
            FormData formData = new FormData();
            formData.Id = createFormDto.Id;
            formData.Remark = "pc";
            formData.CreateTime = createFormDto.CreateTime;
            formData.FormType = FormType.Custom; //1
            formData.FormSettingId = createFormDto.FormSettingId;
            formData.FormVer = 1;
            formData.VerRemark = "v1";
            formData.CreatorId = createFormDto.CreatorId;
            formData = FillFormData(createFormDto, formData);
            if (string.IsNullOrEmpty(formData.Remark))
            {
                formData.Remark = "pc";
            }
            formData.Id = FixInbizId(formData.GroupId, formData.Id);
            formData.FormSettingId = FixInbizId(formData.GroupId, formData.FormSettingId);
            createFormDto.Id = formData.Id;
            createFormDto.FormSettingId = formData.FormSettingId;
            if (null != createFormDto.FormInfo)
            {
                createFormDto.FormInfo.Id = formData.Id;
                createFormDto.FormInfo.FormSettingId = formData.FormSettingId;
            }
            // 2. 新增FormSettingData
            FormSettingData formSettingData = new FormSettingData()
            {
                Id = formData.FormSettingId,
                FormId = formData.Id,
                FormVer = 1,
                VerRemark = "v1",
                PcContents = "{}",
                CreateId = createFormDto.CreatorId,
                CreateTime = createFormDto.CreateTime,
                UpdateId = createFormDto.CreatorId,
                UpdateTime = createFormDto.CreateTime
            };
            formSettingData = FillFormSettingData(createFormDto, formData, formSettingData);

            FormSettingData developFormSettingdata = TransExpV2<FormSettingData, FormSettingData>.Trans(formSettingData);
            developFormSettingdata.Id = FixInbizId(formData.GroupId, Guid.NewGuid().ToString());
            developFormSettingdata.FormVer = 0;
            developFormSettingdata.VerRemark = "develop";
            try
            {
                // 3. 插入规则
                formDao.Insert(formData);
                formSettingDao.Insert(formSettingData);
                formSettingDao.Insert(developFormSettingdata);
                // Callers use this id to address the development copy, which has a generated GUID
                // unrelated to the DTO.
                devFormSettingId = developFormSettingdata.Id;
            }
            catch (Exception ex)
            {
                LogManager.Error("FormService Create Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>"
                    + ex.StackTrace, null);
                throw ex;
            }

            Created(formData);

            return FormHelper.ConvertFormInfo(formData);
        }

        /// <summary>
        /// Saves a design edit to one setting row, the one named by FormSettingId in the DTO. The
        /// form row is read to check it exists and to supply group and form type to
        /// FillFormSettingData; the form row itself is not written back.
        /// </summary>
        public void Update(FormDTO developFormDto)
        {
            // An unknown form id raises an exception naming that id instead of returning a result.
            FormData formEntity = formDao.GetById(developFormDto.Id);
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", developFormDto.Id));
            }
            // FillFormData works on the TransExpV2 result of the loaded row and also normalizes
            // the DTO's connection key and primary key in place.
            FormData formData = TransExpV2<FormData, FormData>.Trans(formEntity);
            formData = FillFormData(developFormDto, formData);
            // The DTO's FormSettingId must name an existing setting row, since the result is used
            // directly.
            FormSettingData formSettingData = formSettingDao.GetById(developFormDto.FormSettingId);
            // The updater id is empty when no current user is available.
            formSettingData.UpdateId = null != Utility.CurrentUser ? Utility.CurrentUser.ID : "";
            formSettingData.UpdateTime = DateTime.Now;
            formSettingData = FillFormSettingData(developFormDto, formData, formSettingData);

            // Only the setting row is stored; cached overlays built from it stay until they
            // expire.
            formSettingDao.Update(formSettingData);
        }

        /// <summary>
        /// Like Update, but FillFormSettingDataByMaster_EDRMS builds the Controls list from the
        /// master DTO's controls filtered by the comma-separated fields and listFields.
        /// </summary>
        public void UpdateByMaster_EDRMS(FormDTO masterFormDto, FormDTO developFormDto, string fields, string listFields)
        {
            FormData formEntity = formDao.GetById(developFormDto.Id);
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", developFormDto.Id));
            }
            FormData formData = TransExpV2<FormData, FormData>.Trans(formEntity);
            formData = FillFormData(developFormDto, formData);

            FormSettingData formSettingData = formSettingDao.GetById(developFormDto.FormSettingId);
            formSettingData.UpdateId = null != Utility.CurrentUser ? Utility.CurrentUser.ID : "";
            formSettingData.UpdateTime = DateTime.Now;
            // fields selects controls by their field name and listFields selects columns inside
            // list-grid configurations.
            formSettingData = FillFormSettingDataByMaster_EDRMS(masterFormDto, developFormDto, formData, formSettingData, fields, listFields);

            formSettingDao.Update(formSettingData);
        }

        /// <summary>
        /// Saves only the script and style hooks (PublicExtend, PublicCss, OnLoadBefore, OnLoaded)
        /// onto the named setting row, leaving contents and controls alone.
        /// </summary>
        public void UpdateByExtendCode_EDRMS(FormDTO developFormDto)
        {
            FormData formEntity = formDao.GetById(developFormDto.Id);
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", developFormDto.Id));
            }
            FormSettingData formSettingData = formSettingDao.GetById(developFormDto.FormSettingId);
            formSettingData.UpdateId = null != Utility.CurrentUser ? Utility.CurrentUser.ID : "";
            formSettingData.UpdateTime = DateTime.Now;
            // No FillFormData call is needed here because none of the copied fields depend on the
            // form row or its group.
            formSettingData = FillFormSettingDataByExtendCode_EDRMS(developFormDto, formSettingData);

            formSettingDao.Update(formSettingData);
        }

        /// <summary>
        /// Saves the development DTO onto its setting row, but every control that also exists in
        /// the master DTO with the same identity takes the master's Setting.
        /// </summary>
        public void UpdateByCompare_EDRMS(FormDTO masterFormDto, FormDTO developFormDto)
        {
            FormData formEntity = formDao.GetById(developFormDto.Id);
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", developFormDto.Id));
            }
            FormSettingData formSettingData = formSettingDao.GetById(developFormDto.FormSettingId);
            formSettingData.UpdateId = null != Utility.CurrentUser ? Utility.CurrentUser.ID : "";
            formSettingData.UpdateTime = DateTime.Now;
            // The matching rules live in FillFormSettingDataByCompare_EDRMS.
            formSettingData = FillFormSettingDataByCompare_EDRMS(masterFormDto, developFormDto, formSettingData);

            formSettingDao.Update(formSettingData);
        }

        /// <summary>
        /// Publishes the development setting as the next version and switches both terminals to it.
        /// Works whether a PC or a mobile form id is passed, because the pair is resolved through
        /// the shared setting id. The development row is cloned with a new GUID, version max+1 and
        /// a remark, then both form rows take the new row's fields: the PC row receives PcContents
        /// and the mobile row MbContents.
        /// </summary>
        public void PublishFormVersion(string formId, string formVerRemark)
        {
            /*
             添加发布版本时，调整发布版本
             1、pc端
                1）新增元数据信息，插入formsetting表记录
                2）修改开发版本元数据信息，修改formsetting表记录
             2、移端
                1）查询移动端表单，如果存在则把form和formsetting的pageType=1的元数据修改
             */
            FormData formEntity = formDao.GetById(formId);
            // An unknown form id raises an exception before any version is computed.
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", formId));
            }
            FormData formMobileData = null;
            // The new published setting row gets a plain GUID, without the root group suffix that
            // Create adds.
            Guid formSettingGuid = Guid.NewGuid();
            string newSettingId = formSettingGuid.ToString();
            string currFormSettingId = formEntity.FormSettingId;
            string pcFormId = "";
            string moFormId = "";
            int formVer = 1;
            string currFormVerRemark = formVerRemark;
            // For a PC id the mobile sibling is optional; for a mobile id the PC row is loaded and
            // replaces formEntity, so formEntity is always the PC row below.
            if (formEntity.PageType == PageType.Computer)
            {
                pcFormId = formEntity.Id;
                moFormId = GetMbFormIdBySettingId(currFormSettingId);
                if (!string.IsNullOrEmpty(moFormId))
                {
                    formMobileData = formDao.GetById(moFormId);
                }
            }
            else
            {
                formMobileData = formEntity;
                moFormId = formMobileData.Id;
                pcFormId = GetPcFormIdBySettingId(currFormSettingId);
                formEntity = formDao.GetById(pcFormId);
            }
            // Versions are counted per PC form: if its highest setting version is 3, the new one
            // is 4 and, with no remark given, its remark is "v4".
            formVer = formSettingDao.GetMaxSettingVer(pcFormId) + 1;
            if (string.IsNullOrEmpty(currFormVerRemark))
            {
                currFormVerRemark = "v" + formVer.ToString();
            }
            // Checked before any change is made; the same check is repeated just before the insert
            // to narrow the window for a concurrent publish taking the same number.
            if (formSettingDao.IsExistFormVersion(pcFormId, formVer))
            {
                throw new Exception(string.Format("FormId={0} And FormVer={1} is Exist", pcFormId, formVer));
            }
            // 1. 更新开发版本FormData & FormSettingData
            FormSettingData formSettingData = formSettingDao.GetDevelopVerDataByFormId(pcFormId);
            // Without a development row there is nothing to publish, so the method returns quietly
            // and nothing is written.
            if (null == formSettingData)
            {
                return;
            }
            // The published row is a clone of the development row, so it carries the development
            // contents and controls at this moment.
            FormSettingData versionSettingData = TransExpV2<FormSettingData, FormSettingData>.Trans(formSettingData);
            versionSettingData.Id = newSettingId;
            versionSettingData.FormVer = formVer;
            versionSettingData.VerRemark = currFormVerRemark;
            // Requires a current user, since its ID is read directly here.
            versionSettingData.CreateId = versionSettingData.UpdateId = Utility.CurrentUser.ID;
            versionSettingData.CreateTime = versionSettingData.UpdateTime = DateTime.Now;

            // 2. 占位 重置状态  未发布等
            formSettingData.CreateId = formSettingData.UpdateId = versionSettingData.CreateId;
            // The development row keeps its content but takes the same creator and times as the
            // new version, so both rows show the same stamp.
            formSettingData.CreateTime = formSettingData.UpdateTime = versionSettingData.CreateTime;

            // Pointing the form row at the new setting makes later GetData overlays read the
            // published row instead of the development one.
            formEntity.FormSettingId = newSettingId;
            formEntity.FormVer = formVer;
            formEntity.VerRemark = currFormVerRemark;
            formEntity.Assembly = versionSettingData.Assembly;
            formEntity.DataSourceType = versionSettingData.DataSourceType;
            formEntity.TableName = versionSettingData.TableName;
            formEntity.PublicExtend = versionSettingData.PublicExtend;
            formEntity.PublicCss = versionSettingData.PublicCss;
            formEntity.OnLoadBefore = versionSettingData.OnLoadBefore;
            formEntity.OnLoaded = versionSettingData.OnLoaded;
            formEntity.ConnStringKey = versionSettingData.ConnStringKey;
            formEntity.FormName = versionSettingData.FormName;
            formEntity.Style = versionSettingData.Style;
            formEntity.Theme = versionSettingData.Theme;
            formEntity.Resources = versionSettingData.Resources;
            formEntity.Readonly = versionSettingData.Readonly;
            formEntity.RequiredMark = versionSettingData.RequiredMark;
            formEntity.ChartTheme = versionSettingData.ChartTheme;
            formEntity.Description = versionSettingData.Description;
            formEntity.FormType = versionSettingData.FormType;
            formEntity.JsExtend = versionSettingData.JsExtend;
            formEntity.PrimaryKey = versionSettingData.PrimaryKey;
            // The PC row receives the PC layout; the mobile row below receives MbContents from the
            // same setting.
            formEntity.Contents = versionSettingData.PcContents;

            // Skipped when the PC form has no mobile sibling.
            if (formMobileData != null)
            {
                formMobileData.FormSettingId = newSettingId;
                formMobileData.FormVer = formVer;
                formMobileData.VerRemark = currFormVerRemark;
                formMobileData.Assembly = versionSettingData.Assembly;
                formMobileData.DataSourceType = versionSettingData.DataSourceType;
                formMobileData.TableName = versionSettingData.TableName;
                formMobileData.PublicExtend = versionSettingData.PublicExtend;
                formMobileData.PublicCss = versionSettingData.PublicCss;
                formMobileData.OnLoadBefore = versionSettingData.OnLoadBefore;
                formMobileData.OnLoaded = versionSettingData.OnLoaded;
                formMobileData.ConnStringKey = versionSettingData.ConnStringKey;
                formMobileData.FormName = versionSettingData.FormName;
                formMobileData.Style = versionSettingData.Style;
                formMobileData.Theme = versionSettingData.Theme;
                formMobileData.Resources = versionSettingData.Resources;
                formMobileData.Readonly = versionSettingData.Readonly;
                formMobileData.RequiredMark = versionSettingData.RequiredMark;
                formMobileData.ChartTheme = versionSettingData.ChartTheme;
                formMobileData.Description = versionSettingData.Description;
                formMobileData.FormType = versionSettingData.FormType;
                formMobileData.JsExtend = versionSettingData.JsExtend;
                formMobileData.PrimaryKey = versionSettingData.PrimaryKey;
                formMobileData.Contents = versionSettingData.MbContents;
            }

            // Write order: new setting row, PC form row, mobile form row, then the development
            // row; a failure at any step is logged and rethrown.
            try
            {
                if (!formSettingDao.IsExistFormVersion(versionSettingData.FormId, versionSettingData.FormVer))
                {
                    formSettingDao.Insert(versionSettingData);
                    formDao.Update(formEntity);
                    if (formMobileData != null)
                    {
                        formDao.Update(formMobileData);
                    }
                    formSettingDao.Update(formSettingData);
                }
                else
                {
                    throw new Exception(string.Format("FormId={0} And FormVer={1} is Exist", versionSettingData.FormId, versionSettingData.FormVer));
                }
            }
            catch (Exception exc)
            {
                LogManager.Error("FormService PublishFormVersion Exception", "Exception.Message=>" + exc.Message + "Exception.StackTrace=>"
                    + exc.StackTrace, null);
                throw exc;
            }
        }


        /// <summary>
        /// 主要将移动表单设计器中增加的原pc表单中没有的控件同步到指定、当前版本对应的pc表单
        /// </summary>
        /// <param name="formId">最开始打开的表单id</param>
        /// <returns>另一端表单id</returns>
        public string SyncOtherTerminalForm(string formId, bool createMobile = true)
        {
            // formDto is the development version ("0") of the opened form and formDtoDev is the
            // version its row currently points at; the mobile or PC sibling is found through the
            // latter's setting id.
            FormDTO formDto = GetByVer(formId, "0");
            FormDTO formDtoDev = Get(formId);
            var formInfo = formDto.FormInfo;

            FormDTO targetDto = null;
            FormInfo mobileFormInfo = null;

            // The opened form is the source, the sibling terminal is the target; control settings
            // flow from source to target and the target keeps its own layout.
            if (formDto.PageType == PageType.Computer)
            {
                // No mobile sibling: either create one from both PC versions and return its id
                // without any further syncing, or return an empty string.
                string mbFormId = GetMbFormIdBySettingId(formDtoDev.FormSettingId);
                if (string.IsNullOrEmpty(mbFormId))
                {
                    if (createMobile)
                    {
                        mobileFormInfo = CreateMobile(Utility.CurrentUser, formDtoDev, formDto);
                        return mobileFormInfo.Id;
                    }
                    return string.Empty;
                }
                targetDto = GetByVer(mbFormId, "0");
                // An empty target layout, or a target with no controls while the source has some,
                // is rebuilt by merging the PC blocks into the mobile layout before syncing.
                if (targetDto.FormInfo.Container.Blocks.Count == 0 || (formInfo.GetControls().Count > 0 && targetDto.FormInfo.GetControls().Count == 0))
                {
                    targetDto.FormInfo.Container.Blocks.Clear();
                    FormHelper.MergeBlockToMobile(formInfo, targetDto.FormInfo);
                }
            }
            else
            {
                // Opened form is mobile: the target is the development version of the PC sibling.
                string pcFormId = GetPcFormIdBySettingId(formDtoDev.FormSettingId);
                targetDto = GetByVer(pcFormId, "0");
                // An empty PC layout takes the mobile container wholesale through TransExpV2.
                if (targetDto.FormInfo.Container.Blocks.Count == 0)
                {
                    targetDto.FormInfo.Container = TransExpV2<ContainerInfo, ContainerInfo>.Trans(formInfo.Container);
                }
            }

            // targetControls is captured before the loop below adds controls, so newly added
            // controls are not candidates for the removal pass.
            var controls = formInfo.GetControls();
            var targetInfo = targetDto.FormInfo;
            var targetControls = targetInfo.GetControls();

            // 新增同步到移动表单
            foreach (var control in controls)
            {
                // Searches every block of the target for the control id and stops at the first
                // block that has it.
                ControlInfo finalControl = null;
                foreach (var block in targetInfo.Container.Blocks)
                {
                    finalControl = block.GetControl(control.Id);
                    if (finalControl != null)
                    {
                        break;
                    }
                }
                // A missing control is appended to the first column of the last block, so the
                // target must have at least one block with at least one column here.
                if (finalControl == null)
                {
                    finalControl = new ControlInfo();
                    finalControl.Id = control.Id;
                    finalControl.ControlType = control.ControlType;
                    finalControl.Setting = control.Setting;
                    targetInfo.Container.Blocks[targetInfo.Container.Blocks.Count - 1].Columns[0].Controls.Add(finalControl);
                }
                else
                {
                    // An existing control keeps its position in the target layout but takes the
                    // source's type and settings.
                    finalControl.ControlType = control.ControlType;
                    finalControl.Setting = control.Setting;
                }
            }

            //删除移动表单已有，但会到pc表单不存在的控件
            foreach (var control in targetControls)
            {
                // Removal pass: a target control whose id does not appear among the source
                // controls is deleted from the target layout.
                bool exist = false;
                foreach (var sourceControl in controls)
                {
                    if (sourceControl.Id == control.Id)
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    targetInfo.RemoveControl(control.Id);
                }
            }

            // The result is stored on the setting row of the opened form's development version;
            // the target's layout goes in the other terminal's column, so an opened mobile form
            // writes PcContents and an opened PC form writes MbContents.
            FormSettingData formSetting = formSettingDao.GetById(formDto.FormSettingId);
            if (formDto.PageType == PageType.Mobile)
            {
                formSetting.PcContents = JsonConvert.SerializeObject(targetInfo);
            }
            else
            {
                formSetting.MbContents = JsonConvert.SerializeObject(targetInfo);
            }

            // Only this setting row is saved; the target form row itself is not written here.
            formSettingService.formSettingDao.Update(formSetting);

            // Returns the id of the synced sibling form.
            return targetDto.Id;
        }

        /// <summary>
        /// Deletes a form with all its setting rows and its mobile sibling row, optionally dropping
        /// the data table. Returns false for an unknown id or when any step throws (the exception
        /// is logged); the operation log is written only after a successful delete.
        /// </summary>
        public bool Delete(MelvoZa.Dto.Org.UserInfo userInfo, string formId, bool deleteTable = false)
        {
            FormData form = formDao.GetById(formId);
            if (null == form)
            {
                return false;
            }
            try
            {
                // The overlay supplies the data source type and contents needed to decide on and
                // perform the table drop.
                ConvertToFormData(form);
                FormInfo formInfo = FormHelper.ConvertFormInfo(form);

                string mobileFormId = string.Empty;
                IEnumerable<FormSettingData> formSettingData = null;
                if (!string.IsNullOrEmpty(form.FormSettingId))
                {
                    // Both lookups depend on the setting id: without one there is no mobile
                    // sibling lookup and no setting rows to delete.
                    mobileFormId = GetFormIdBySettingId(form.FormSettingId, PageType.Mobile);
                    // All setting rows stored under this form id, every version including
                    // development.
                    formSettingData = formSettingDao.GetDataByFormId(form.Id, "ID", null, null, null, null);
                }
                // Only built-in data sources have their table dropped, and only when the caller
                // asks for it.
                if (deleteTable && form.DataSourceType == DataSourceType.BuildIn)
                {
                    FormHelper.DeleteFormTable(formInfo);
                }
                if (null != formSettingData)
                {
                    formSettingDao.Delete(formSettingData, false);
                }
                if (!string.IsNullOrEmpty(mobileFormId))
                {
                    // The mobile sibling row goes before the PC row; its setting content lives on
                    // the shared setting rows already deleted.
                    formDao.Delete(mobileFormId);
                }
                formDao.Delete(form);
            }
            catch (Exception ex)
            {
                LogManager.Error("FormService Delete Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>"
                    + ex.StackTrace, null);
                return false;
            }

            // The log entry records code 64 with the "delete form" text and a "yyyy-MM-dd
            // HH:mm:ss" timestamp.
            EFormOperationLogData log = Mapper.Map<FormData, EFormOperationLogData>(form);
            log.OptType = 64;
            log.OptContent = "delete form " + form.FormName;
            log.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            EFormOperationLogProvider.WriteLog(log);

            return true;
        }

        /// <summary>
        /// Deletes each id in turn and reports true whatever the individual results were; an
        /// unknown id is simply skipped by Delete.
        /// </summary>
        public bool DeleteList(MelvoZa.Dto.Org.UserInfo userInfo, string[] formIds, bool deleteTable = false)
        {
            foreach (var id in formIds)
            {
                this.Delete(userInfo, id, deleteTable);
            }
            return true;
        }

        public bool IsExist(string groupId, string rootGroupId, string formName)
        {
            // Every form of the root group is loaded and overlaid, one setting lookup per form,
            // before the name comparison.
            var rootForms = this.GetForms(rootGroupId, false);

            // Both names pass through GetCultureLangValue with an empty second argument before
            // being compared case-insensitively.
            var langFormName = lanHelperService.GetCultureLangValue(formName, "");

            // A match needs the same group id (case-insensitive), the same resolved name and a PC
            // page type; mobile siblings never count as duplicates.
            return rootForms.FirstOrDefault(x => x.FormGroup.Id.Equals(groupId, StringComparison.OrdinalIgnoreCase) && lanHelperService.GetCultureLangValue(x.FormName, "").Equals(langFormName, StringComparison.OrdinalIgnoreCase)
              && (x.PageType.Equals(PageType.Computer))) != null;
        }

        public bool IsExistTable(string connStringKey, string tableName)
        {
            return DbHelper.DbApi(connStringKey).CheckTableExist(tableName);
        }

        /// <summary>
        /// Resolves the root group of groupId and checks for a same-named PC form inside groupId.
        /// </summary>
        public bool IsExist(string groupId, string formName)
        {
            FormGroupData groupData = formGroupDao.GetById(groupId);
            if (groupData != null)
            {
                // A group with an empty RootId is itself the root.
                string parentId = string.IsNullOrEmpty(groupData.RootId) ? groupData.Id : groupData.RootId;
                return IsExist(groupId, parentId, formName);
            }

            // An unknown group reports the name as taken, so callers such as CreateByInBiz pick a
            // different name.
            return true; //表单组不存在，认为是存在
        }

        /// <summary>
        /// Flips the publish status of the form, its mobile sibling and its current setting row.
        /// Published becomes Origin and any other status becomes Published. Returns false only for
        /// an unknown form id.
        /// </summary>
        public bool TogglePublish(string formId)
        {
            FormData form = formDao.GetById(formId);
            if (null == form)
            {
                return false;
            }
            form.PublishStatus = form.PublishStatus == PublishStatus.Published ? PublishStatus.Origin : PublishStatus.Published;
            formDao.Update(form);
            if (!string.IsNullOrEmpty(form.FormSettingId))
            {
                // The mobile sibling gets the same status and a fresh modified time; the PC row's
                // modified time is left as it was.
                FormData mbForm = formDao.GetFormBySettingId(form.FormSettingId, PageType.Mobile);
                if (null != mbForm)
                {
                    mbForm.PublishStatus = form.PublishStatus;
                    mbForm.ModifiedTime = DateTime.Now;
                    formDao.Update(mbForm);
                }
                // Only the setting row the form currently points at is updated, not other
                // versions.
                FormSettingData formSetting = formSettingDao.GetById(form.FormSettingId);
                if (null != formSetting)
                {
                    formSetting.PublishStatus = form.PublishStatus;
                    formSettingDao.Update(formSetting);
                }
            }
            return true;
        }

        /// <summary>
        /// Each listed row is overlaid with its current setting, which costs one cache or database
        /// lookup per form.
        /// </summary>
        public IList<FormData> GetForms(string formGroupId, bool containShared = false)
        {
            IList<FormData> formDataList = formDao.GetForms(formGroupId, containShared).ToList();
            foreach (FormData formData in formDataList)
            {
                ConvertToFormData(formData);
            }
            return formDataList;
        }

        /// <summary>
        /// Same as the previous overload with an extra page type filter passed to the DAO.
        /// </summary>
        public IList<FormData> GetForms(string formGroupId, string pageType, bool containShared)
        {
            IList<FormData> formDataList = formDao.GetForms(formGroupId, pageType, containShared).ToList();
            foreach (FormData formData in formDataList)
            {
                ConvertToFormData(formData);
            }
            return formDataList;
        }

        /// <summary>
        /// 获取具有指定表的所有表单
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public IList<FormData> GetForms(string tableName, string pageType, string dataSourceType = null)
        {
            // Lists forms bound to a given table, each overlaid with its current setting.
            IList<FormData> formDataList = formDao.GetForms(tableName, pageType, dataSourceType).ToList();
            foreach (FormData formData in formDataList)
            {
                ConvertToFormData(formData);
            }
            return formDataList;
        }

        /// <summary>
        /// 不管表单是否共享，有权限的PC端所有表单
        /// </summary>
        /// <returns></returns>
        public IList<FormDTO> GetFormsByGroupId(string formGroupId, bool containShared = false)
        {
            // Loads every form of the group through the DAO, overlays each and maps them to DTOs;
            // no rows gives an empty list.
            IList<FormData> formDataList = formDao.GetAllFormsByGroupId(formGroupId, containShared).ToList();
            foreach (FormData formData in formDataList)
            {
                ConvertToFormData(formData);
            }

            // The empty case returns a new list instead of the mapped empty sequence.
            if (formDataList.Any())
            {
                return formDataList.Select(Mapper.Map<FormData, FormDTO>).ToList();
            }

            return new List<FormDTO>();
        }

        /// <summary>
        /// 某文件夹下有权限的PC端所有表单
        /// </summary>
        /// <returns></returns>
        public IList<FormDTO> GetForms(FormSearchInfo searchInfo, out int total)
        {
            // A null search info gives an empty list and a total of 0.
            total = 0;
            if (searchInfo != null)
            {
                // The DAO fills pagingContext.TotalCount, which becomes the out total.
                PagingContext pagingContext = new PagingContext { PageSize = searchInfo.PageSize, PageIndex = searchInfo.PageIndex };
                IEnumerable<FormData> formDataList = formDao.GetForms(searchInfo.GroupId, searchInfo.FormName, string.Format("{0}", searchInfo.Status), searchInfo.Sort, searchInfo.Order, pagingContext, searchInfo.PageType);

                foreach (FormData formData in formDataList)
                {
                    // Rows without a setting id are left with their own field values instead of
                    // being overlaid.
                    if (!string.IsNullOrEmpty(formData.FormSettingId))
                    {
                        this.ConvertToFormData(formData);
                    }
                    // An empty connection key gets the same fallback key used throughout this
                    // class.
                    if (string.IsNullOrEmpty(formData.ConnStringKey))
                    {
                        formData.ConnStringKey = "edoc2v5";
                    }
                }

                if (formDataList.Any())
                {
                    // The total is only taken from the paging context when the page has rows; an
                    // empty page reports 0.
                    total = pagingContext.TotalCount;
                    return formDataList.Select(item => Mapper.Map<FormData, FormDTO>(item)).ToList();
                }
            }

            return new List<FormDTO>();
        }

        /// <summary>
        /// 某文件夹下有权限的PC端所有表单
        /// </summary>
        /// <returns></returns>
        public IList<FormData> GetFormDatas(FormSearchInfo searchInfo, out int total)
        {
            // Same search and overlay as the DTO variant above, but returns the rows themselves.
            total = 0;
            if (searchInfo != null)
            {
                PagingContext pagingContext = new PagingContext { PageSize = searchInfo.PageSize, PageIndex = searchInfo.PageIndex };
                List<FormData> formDataList = formDao.GetForms(searchInfo.GroupId, searchInfo.FormName, string.Format("{0}", searchInfo.Status), searchInfo.Sort, searchInfo.Order, pagingContext, searchInfo.PageType).ToList();

                foreach (FormData formData in formDataList)
                {
                    if (!string.IsNullOrEmpty(formData.FormSettingId))
                    {
                        this.ConvertToFormData(formData);
                    }
                    if (string.IsNullOrEmpty(formData.ConnStringKey))
                    {
                        formData.ConnStringKey = "edoc2v5";
                    }
                }

                if (formDataList.Any())
                {
                    total = pagingContext.TotalCount;
                    return formDataList;
                }
            }

            return new List<FormData>();
        }

        public IList<FormData> GetPlainFormDatas(FormSearchInfo searchInfo, out int total)
        {
            // Same search as GetFormDatas without the setting overlay, so rows carry the values
            // stored on the form table; only the connection key fallback is applied.
            total = 0;
            if (searchInfo != null)
            {
                PagingContext pagingContext = new PagingContext { PageSize = searchInfo.PageSize, PageIndex = searchInfo.PageIndex };
                List<FormData> formDataList = formDao.GetForms(searchInfo.GroupId, searchInfo.FormName, string.Format("{0}", searchInfo.Status), searchInfo.Sort, searchInfo.Order, pagingContext, searchInfo.PageType).ToList();

                foreach (FormData formData in formDataList)
                {
                    if (string.IsNullOrEmpty(formData.ConnStringKey))
                    {
                        formData.ConnStringKey = "edoc2v5";
                    }
                }

                if (formDataList.Any())
                {
                    total = pagingContext.TotalCount;
                    return formDataList;
                }
            }

            return new List<FormData>();
        }

        /// <summary>
        /// 无条件的获取某文件夹下所有表单
        /// </summary>
        /// <returns></returns>
        public IList<FormData> GetFormsByGroupId(FormSearchInfo searchInfo, out int total)
        {
            // Pages all forms of a group with no name or status filter and no overlay; null search
            // info gives an empty list with total 0.
            total = 0;
            if (searchInfo != null)
            {
                PagingContext pagingContext = new PagingContext { PageSize = searchInfo.PageSize, PageIndex = searchInfo.PageIndex };
                // Only group id, paging and page type are passed to the DAO.
                List<FormData> formDataList = formDao.GetFormsByGroupId(searchInfo.GroupId, pagingContext, searchInfo.PageType).ToList();

                foreach (FormData formData in formDataList)
                {
                    if (string.IsNullOrEmpty(formData.ConnStringKey))
                    {
                        formData.ConnStringKey = "edoc2v5";
                    }
                }

                if (formDataList.Any())
                {
                    total = pagingContext.TotalCount;
                    return formDataList;
                }
            }

            return new List<FormData>();
        }

        /// <summary>
        /// 从找到的主从表单创建
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="createInfo"></param>
        /// <returns></returns>
        public FormInfo GenerateList(UserInfo userInfo, FormDTO createInfo)
        {
            // Stamps creation and modification times and the creator, turns a null or empty
            // description into an empty string, then hands the DTO to Create.
            createInfo.CreateTime = DateTime.Now;
            createInfo.ModifiedTime = DateTime.Now;
            createInfo.CreatorId = userInfo.ID;
            createInfo.Description = string.IsNullOrEmpty(createInfo.Description) ? string.Empty : createInfo.Description;

            return Create(createInfo);
        }

        /// <summary>
        /// Finds the first control whose settings contain a property with id "fieldName" and a
        /// value equal to field.
        /// </summary>
        public ControlInfo GetControlByField(FormInfo formInfo, string field)
        {
            ControlInfo findControl = null;
            IList<ControlInfo> controls = formInfo.GetControls();
            // An empty field returns null; the control list has already been built by then.
            if (string.IsNullOrEmpty(field))
            {
                return null;
            }

            foreach (var con in controls)
            {
                foreach (var prop in con.Setting)
                {
                    // The inner loop keeps scanning after a match, but any match marks the
                    // control, and the outer loop stops at the first marked control.
                    if (prop.id.Equals("fieldName") && prop.value.Equals(field))
                    {
                        findControl = con;
                    }
                }
                if (findControl != null)
                {
                    break;
                }
            }

            return findControl;
        }

        #region 权限
        /// <summary>
        /// Admins always pass. Otherwise the permission is computed on the form's root group as a
        /// designer list; if that is unset or none, it is computed again on the system form group
        /// whose publish status equals the form's. The result is whether the final value carries
        /// the designer right.
        /// </summary>
        public bool GetDesignerPerm(string formId, string userId)
        {
            if (PermFilter.IsAdmin(userId))
            {
                return true;
            }

            FormData formData = formDao.GetById(formId);
            // The form row must exist and have its FormGroup loaded, since its RootId and creator
            // are read here.
            ObjectInfo objectInfo = new ObjectInfo
            {
                ObjectId = formData.FormGroup.RootId,
                ObjectType = "melvoza.form.desingerList",
                CreatorId = formData.CreatorId,
                Parents = new List<ObjectInfo>()
            };
            long perm = AccessControl.CalculatePermission(userId, objectInfo);
            if (PermFilter.PermIsNotSet(perm) || PermFilter.PermIsNone(perm))
            {
                var groups = formGroupDao.GetSystemFormGroup();
                // Requires a system form group with the form's publish status, because group.Id is
                // read next.
                var group = groups.FirstOrDefault(x => x.PublishStatus == formData.PublishStatus);
                objectInfo = new ObjectInfo
                {
                    ObjectId = group.Id,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = string.Empty,
                    Parents = new List<ObjectInfo>()
                };
                perm = AccessControl.CalculatePermission(userId, objectInfo);
            }

            return PermFilter.PermHasDesigner(perm);
        }

        /// <summary>
        /// Same checks as the form-id overload, with root id, creator and status taken from the DTO
        /// instead of a database read.
        /// </summary>
        public bool GetDesignerPerm(FormDTO formDto, string userId)
        {
            if (PermFilter.IsAdmin(userId))
            {
                return true;
            }

            ObjectInfo objectInfo = new ObjectInfo
            {
                ObjectId = formDto.RootId,
                ObjectType = "melvoza.form.desingerList",
                CreatorId = formDto.CreatorId,
                Parents = new List<ObjectInfo>()
            };
            long perm = AccessControl.CalculatePermission(userId, objectInfo);
            if (PermFilter.PermIsNotSet(perm) || PermFilter.PermIsNone(perm))
            {
                var groups = formGroupDao.GetSystemFormGroup();
                var group = groups.FirstOrDefault(x => x.PublishStatus == formDto.Status);
                objectInfo = new ObjectInfo
                {
                    ObjectId = group.Id,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = string.Empty,
                    Parents = new List<ObjectInfo>()
                };
                perm = AccessControl.CalculatePermission(userId, objectInfo);
            }

            return PermFilter.PermHasDesigner(perm);
        }

        /// <summary>
        /// Decides whether a user may view a form. Admins pass even with a null DTO. A form-level
        /// preview right grants access. If the form-level value is unset, the check falls back to
        /// the root group (with the group's creator), and if that is unset or none, to the matching
        /// system group. An explicit form-level value without preview denies access with no
        /// fallback.
        /// </summary>
        public bool  GetFormPerm(FormDTO formDto, string userId)
        {
            // The null-conditional read lets the admin check run before the null check below.
            string formId = formDto?.Id;
            bool havePerm = false;

            if (PermFilter.IsAdmin(userId))
            {
                return true;
            }
            if (null == formDto)
            {
                return false;
            }

            //1.判断是否是文件夹创建的人
            ObjectInfo objectInfo = new ObjectInfo
            {
                ObjectId = formId,
                ObjectType = "melvoza.form",
                CreatorId = formDto.CreatorId,
                Parents = new List<ObjectInfo>()
            };
            // Example: a user with an explicit form permission lacking preview gets false here,
            // because neither branch below applies.
            long perm = AccessControl.CalculatePermission(userId, objectInfo);
            if (PermFilter.PermHasPreview(perm))
            {
                havePerm = true;
            }
            else if (PermFilter.PermIsNotSet(perm))
            {
                //1.表单继承文件夹的权限
                var groupData = formGroupDao.GetById(formDto.RootId);
                // The root group is treated as a designer-list object and must exist, since its
                // creator id is read.
                objectInfo = new ObjectInfo
                {
                    ObjectId = formDto.RootId,
                    ObjectType = "melvoza.form.desingerList",
                    CreatorId = groupData.CreatorId,
                    Parents = new List<ObjectInfo>()
                };
                perm = AccessControl.CalculatePermission(userId, objectInfo);

                //3. 系统文件夹权限
                if (PermFilter.PermIsNotSet(perm) || PermFilter.PermIsNone(perm))
                {
                    //3. 继承系统文件夹权限
                    var groupDataPub = formGroupDao.GetSystemFormGroup().FirstOrDefault(x => x.PublishStatus == formDto.Status);

                    // The system group with the form's status is the last fallback and must exist.
                    objectInfo = new ObjectInfo
                    {
                        ObjectId = groupDataPub.Id,
                        ObjectType = "melvoza.form.desingerList",
                        CreatorId = string.Empty,
                        Parents = new List<ObjectInfo>()
                    };
                    perm = AccessControl.CalculatePermission(userId, objectInfo);
                }

                // Whichever fallback produced the final value, only the preview right counts.
                if (PermFilter.PermHasPreview(perm))
                {
                    havePerm = true;
                }
            }

            return havePerm;
        }
        #endregion

        /// <summary>
        /// Access is the same check as GetFormPerm.
        /// </summary>
        public bool IsHaveAccessPerm(FormDTO formDto, string userId)
        {
            return GetFormPerm(formDto, userId);
        }

        #region 允许字段
        /// <summary>
        /// Returns every form row overlaid with its current setting, or null when the DAO returns
        /// null.
        /// </summary>
        public IList<FormData> GetAll()
        {
            var entries = formDao.Select(null, null, null);
            if (entries == null)
            {
                return null;
            }

            foreach (FormData formData in entries)
            {
                this.ConvertToFormData(formData);
            }

            return entries.ToList();
        }
        #endregion

        #region 数据转换

        /// <summary>
        /// Finds the form of the given terminal attached to a setting id and overlays it; an empty
        /// id or no match gives null.
        /// </summary>
        public FormData GetFormDataBySettingId(string formSettingId, PageType pageType)
        {
            if (string.IsNullOrEmpty(formSettingId))
            {
                return null;
            }
            FormData formData = formDao.GetFormBySettingId(formSettingId, pageType);
            if (formData != null)
            {
                this.ConvertToFormData(formData);
                return formData;
            }
            return null;
        }

        /// <summary>
        /// DTO form of GetFormDataBySettingId, null when nothing matches.
        /// </summary>
        public FormDTO GetFormDtoBySettingId(string formSettingId, PageType pageType)
        {
            FormData formData = this.GetFormDataBySettingId(formSettingId, pageType);
            if (formData != null)
            {
                return Mapper.Map<FormData, FormDTO>(formData);
            }
            return null;
        }

        /// <summary>
        /// Lists all setting versions of a form (resolved to its PC form) as anonymous objects.
        /// Each entry is labelled "develop" for version 0, "publishonline" for the positive version
        /// the opened form currently points at, and "publish" for other positive versions;
        /// development entries go to the front.
        /// </summary>
        public object GetFormVersionList(string formId, string verRemark, string sortField, string sortDirection, PagingContext pagingContext)
        {
            // The id as passed is kept so every entry reports it, even when a mobile id is
            // resolved to its PC sibling for the query.
            string sourceFormId = formId;
            var formDto = this.Get(formId);
            if (null == formDto)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", formId));

            }
            if (formDto.PageType == PageType.Mobile)
            {
                formId = this.GetPcFormIdBySettingId(formDto.FormSettingId);
            }
            // The DAO applies the remark filter, sorting and paging.
            List<FormSettingData> formSettingList = formSettingDao.GetDataByFormId(formId, "", verRemark, sortField, sortDirection, pagingContext).ToList();
            List<object> versionList = new List<object>();
            formSettingList.ForEach(formSettingData =>
            {
                // If resolving the creator's name throws, the raw creator id is shown instead.
                var userName = formSettingData.CreateId;
                try
                {
                    userName = OrgServiceManager.UserService.GetUserById(formSettingData.CreateId).Name;
                }
                catch { }

                string formVerType = "";
                // Example: rows for versions 1, 2 and 0 with the form pointing at version 2's row
                // give develop, publish (1), publishonline (2).
                if (formSettingData.FormVer > 0 && formSettingData.Id == formDto.FormSettingId)
                {
                    formVerType = "publishonline";
                }
                else if (formSettingData.FormVer > 0)
                {
                    formVerType = "publish";
                }
                else
                {
                    formVerType = "develop";
                }
                // Every entry reports isMe as true.
                bool isMe = true;

                var versionItem = new
                {
                    formSettingId = formSettingData.Id,
                    formId = sourceFormId,
                    formVer = formSettingData.FormVer,
                    verRemark = formSettingData.VerRemark,
                    isMe = isMe,
                    formVerType = formVerType,
                    userName,
                    updateTime = formSettingData.CreateTime.ToString("yyyy-MM-dd HH:mm:ss")
                };

                // updateTime in the entry is the setting row's creation time, formatted
                // "yyyy-MM-dd HH:mm:ss".
                if (versionItem.formVer > 0)
                {
                    versionList.Add(versionItem);
                }
                else
                {
                    versionList.Insert(0, versionItem);
                }
            });
            return versionList;
        }

        /// <summary>
        /// Restores a published version into the development row: the chosen version's content is
        /// written onto the development row, which keeps its own id, version 0 and remark. Form
        /// rows are untouched, so the online version does not change.
        /// </summary>
        public void CheckoutFormVersion(string formId, int formVer)
        {
            FormDTO formDto = this.Get(formId);
            if (null == formDto)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", formId));

            }
            if (formDto.PageType == PageType.Mobile)
            {
                formId = this.GetPcFormIdBySettingId(formDto.FormSettingId);
            }
            // Both rows are looked up under the PC form id, and both must exist for the copy
            // below.
            FormSettingData formSettingData = formSettingDao.GetDataByFormIdAndFormVer(formId, formVer);
            FormSettingData devFormSettingData = formSettingDao.GetDevelopVerDataByFormId(formId);
            FormSettingData newTempSettingData = TransExpV2<FormSettingData, FormSettingData>.Trans(formSettingData);
            // Keeping the development row's identity means the update overwrites it instead of
            // changing the published row.
            newTempSettingData.Id = devFormSettingData.Id;
            newTempSettingData.FormVer = devFormSettingData.FormVer;
            newTempSettingData.VerRemark = devFormSettingData.VerRemark;

            // Creator and times come from the restored version, so the development row shows when
            // that version was made.
            newTempSettingData.CreateId = newTempSettingData.UpdateId = formSettingData.CreateId;
            newTempSettingData.CreateTime = newTempSettingData.UpdateTime = formSettingData.CreateTime;
            formSettingDao.Update(newTempSettingData);
        }

        /// <summary>
        /// Removes the setting row for one version of the PC form, whichever terminal's id is
        /// passed.
        /// </summary>
        public void DeleteFormVersion(string formId, int formVer)
        {
            FormDTO formDto = this.Get(formId);
            if (null == formDto)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", formId));

            }
            if (formDto.PageType == PageType.Mobile)
            {
                formId = this.GetPcFormIdBySettingId(formDto.FormSettingId);
            }
            FormSettingData formSettingData = formSettingDao.GetDataByFormIdAndFormVer(formId, formVer);
            formSettingDao.Delete(formSettingData);
        }

        /// <summary>
        /// Switches the online version of a form pair to an existing published setting without
        /// creating one: both the PC row and the mobile sibling take that setting's id, version and
        /// fields, with PcContents and MbContents respectively.
        /// </summary>
        public void OnlineFormVersion(string formId, int formVer)
        {

            FormData formEntity = formDao.GetById(formId);
            if (null == formEntity)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", formId));
            }
            FormData formMobileData = null;
            string pcFormId = "";
            string moFormId = "";
            // As in PublishFormVersion, formEntity ends up as the PC row whichever terminal's id
            // is passed.
            if (formEntity.PageType == PageType.Computer)
            {
                pcFormId = formEntity.Id;
                moFormId = GetMbFormIdBySettingId(formEntity.FormSettingId);
                if (!string.IsNullOrEmpty(moFormId))
                {
                    formMobileData = formDao.GetById(moFormId);
                }
            }
            else
            {
                formMobileData = formEntity;
                moFormId = formMobileData.Id;
                pcFormId = GetPcFormIdBySettingId(formEntity.FormSettingId);
                formEntity = formDao.GetById(pcFormId);
            }
            // The setting row must exist for that version, since its fields are read without a
            // check.
            FormSettingData formSettingData = formSettingDao.GetDataByFormIdAndFormVer(pcFormId, formVer);

            formEntity.FormSettingId = formSettingData.Id;
            formEntity.FormVer = formSettingData.FormVer;
            formEntity.VerRemark = formSettingData.VerRemark;
            formEntity.Assembly = formSettingData.Assembly;
            formEntity.DataSourceType = formSettingData.DataSourceType;
            formEntity.TableName = formSettingData.TableName;
            formEntity.PublicExtend = formSettingData.PublicExtend;
            formEntity.PublicCss = formSettingData.PublicCss;
            formEntity.OnLoadBefore = formSettingData.OnLoadBefore;
            formEntity.OnLoaded = formSettingData.OnLoaded;
            formEntity.ConnStringKey = formSettingData.ConnStringKey;
            formEntity.FormName = formSettingData.FormName;
            formEntity.Style = formSettingData.Style;
            formEntity.Theme = formSettingData.Theme;
            formEntity.Resources = formSettingData.Resources;
            formEntity.Readonly = formSettingData.Readonly;
            formEntity.RequiredMark = formSettingData.RequiredMark;
            formEntity.ChartTheme = formSettingData.ChartTheme;
            formEntity.Description = formSettingData.Description;
            formEntity.FormType = formSettingData.FormType;
            formEntity.JsExtend = formSettingData.JsExtend;
            formEntity.PrimaryKey = formSettingData.PrimaryKey;
            formEntity.Contents = formSettingData.PcContents;
            if (formMobileData != null)
            {
                formMobileData.FormSettingId = formSettingData.Id;
                formMobileData.FormVer = formSettingData.FormVer;
                formMobileData.VerRemark = formSettingData.VerRemark;
                formMobileData.Assembly = formSettingData.Assembly;
                formMobileData.DataSourceType = formSettingData.DataSourceType;
                formMobileData.TableName = formSettingData.TableName;
                formMobileData.PublicExtend = formSettingData.PublicExtend;
                formMobileData.PublicCss = formSettingData.PublicCss;
                formMobileData.OnLoadBefore = formSettingData.OnLoadBefore;
                formMobileData.OnLoaded = formSettingData.OnLoaded;
                formMobileData.ConnStringKey = formSettingData.ConnStringKey;
                formMobileData.FormName = formSettingData.FormName;
                formMobileData.Style = formSettingData.Style;
                formMobileData.Theme = formSettingData.Theme;
                formMobileData.Resources = formSettingData.Resources;
                formMobileData.Readonly = formSettingData.Readonly;
                formMobileData.RequiredMark = formSettingData.RequiredMark;
                formMobileData.ChartTheme = formSettingData.ChartTheme;
                formMobileData.Description = formSettingData.Description;
                formMobileData.FormType = formSettingData.FormType;
                formMobileData.JsExtend = formSettingData.JsExtend;
                formMobileData.PrimaryKey = formSettingData.PrimaryKey;
                formMobileData.Contents = formSettingData.MbContents;
            }
            try
            {
                formDao.Update(formEntity);
                if (formMobileData != null)
                {
                    formDao.Update(formMobileData);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// PC form id that shares the given setting id, or empty when none.
        /// </summary>
        public string GetPcFormIdBySettingId(string formSettingId)
        {
            return GetFormIdBySettingId(formSettingId, PageType.Computer);
        }

        /// <summary>
        /// Mobile form id that shares the given setting id, or empty when none.
        /// </summary>
        public string GetMbFormIdBySettingId(string formSettingId)
        {
            return GetFormIdBySettingId(formSettingId, PageType.Mobile);
        }


        /// <summary>
        /// Resolves the form of one terminal attached to a setting id, through a ten-second local
        /// cache.
        /// </summary>
        public string GetFormIdBySettingId(string formSettingId, PageType pageType)
        {
            if (string.IsNullOrEmpty(formSettingId))
            {
                return "";
            }
            // The key is upper-cased, so setting id "s1" on a PC page gives
            // "GETFORMIDBYSETTINGID-S1COMPUTER" and ids differing only in case share an entry.
            string cacheKey = ("GetFormIdBySettingId-" + formSettingId + pageType.ToString()).ToUpper();
            if (Utility.FormLocalCacheManager.ContainsKey(cacheKey))
            {
                return (string)Utility.FormLocalCacheManager.Get(cacheKey);
            }
            // Empty results are not cached, so a form without a mobile sibling is queried every
            // time.
            string formid = formDao.GetFormIdBySettingId(formSettingId, pageType);
            if (!string.IsNullOrEmpty(formid))
            {
                // Entries live for ten seconds, which bounds how long a deleted or re-linked
                // sibling can still be returned.
                Utility.FormLocalCacheManager.Add(cacheKey, formid, new ExpirationCacheDependency(DateTime.Now.AddSeconds(10)));
            }
            return formid;
        }

        /// <summary>
        ///获取特定版本的表单
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="pageType"></param>
        /// <param name="dataSourceType"></param>
        /// <returns></returns>
        public IList<FormData> GetVersionForms(string formVer, string tableName, string pageType, string dataSourceType = null)
        {
            // Resolves the same version of every form bound to a table; forms without that version
            // come back at their current version, as GetDataByVer falls back.
            IList<FormData> formDataList = formDao.GetForms(tableName, pageType, dataSourceType).ToList();

            List<FormData> versionFormDataList = new List<FormData>();
            foreach (FormData formData in formDataList)
            {
                versionFormDataList.Add(GetDataByVer(formData.Id, formVer));
            }
            return versionFormDataList;
        }

        /// <summary>
        /// Highest setting version stored for the form id; PublishFormVersion adds one to it.
        /// </summary>
        public int GetMaxSettingVer(string formId)
        {
            return formSettingDao.GetMaxSettingVer(formId);
        }

        /// <summary>
        /// Inserts an imported form row and creates or updates its setting row. A mobile import
        /// attaches to an existing setting row (the PC one) and returns null if there is none. A PC
        /// import with a new setting fills every setting field; one with an existing setting only
        /// replaces contents, name, form id and version.
        /// </summary>
        public FormInfo CreateForImport(UserInfo userInfo, FormDTO createInfo, string oldFormId = "")
        {
            // Imports without a setting id get a fresh GUID, which makes the setting row new
            // below.
            if (string.IsNullOrEmpty(createInfo.FormSettingId))
            {
                createInfo.FormSettingId = Guid.NewGuid().ToString();
            }
            if (string.IsNullOrEmpty(createInfo.ConnStringKey))
            {
                createInfo.ConnStringKey = "edoc2v5";
            }
            // A connection key of "1" is replaced by the same fallback key as an empty one.
            if (createInfo.ConnStringKey == "1")
            { //规范化旧版本导出配置
                createInfo.ConnStringKey = "edoc2v5";
            }
            // Empty primary key defaults: "Id" for built-in sources, "ID" for SQL Server and
            // Oracle, otherwise left empty.
            if (string.IsNullOrEmpty(createInfo.PrimaryKey))
            {
                if (createInfo.DataSourceType == DataSourceType.BuildIn)
                {
                    createInfo.PrimaryKey = "Id";
                }
                else if (createInfo.DataSourceType == DataSourceType.SQLServer || createInfo.DataSourceType == DataSourceType.Oracle)
                {
                    createInfo.PrimaryKey = "ID";
                }
            }
            // A version of 0 becomes 1 with remark "v1", so an import never lands as a development
            // row.
            if (createInfo.FormVer == 0)
            {
                createInfo.FormVer = 1;
                createInfo.VerRemark = "v1";
            }
            if (createInfo.PageType == PageType.Computer && string.IsNullOrEmpty(createInfo.Remark))
            {
                createInfo.Remark = "pc";
            }
            if (createInfo.PageType == PageType.Mobile && string.IsNullOrEmpty(createInfo.Remark))
            {
                createInfo.Remark = "mobile";
            }
            if (string.IsNullOrEmpty(createInfo.Contents))
            {
                createInfo.Contents = "{}";
            }

            // 1. 新增FormSettingData
            FormSettingData formSettingData = null;
            // Looked up before the form row is built; for PC imports a null result means a new
            // setting row is created.
            formSettingData = formSettingService.formSettingDao.GetById(createInfo.FormSettingId);
            if (createInfo.PageType == PageType.Mobile)
            {
                if (null == formSettingData)
                {
                    return null; //找不到相关的PC端表单
                }
            }

            FormData formData = new FormData();
            formData.Id = createInfo.Id;
            formData.FormName = createInfo.FormName;
            formData.CreatorId = createInfo.CreatorId;
            formData.CreateTime = createInfo.CreateTime;
            formData.ModifiedTime = createInfo.ModifiedTime;
            formData.FormSettingId = createInfo.FormSettingId;
            formData.FormVer = createInfo.FormVer;
            formData.VerRemark = createInfo.VerRemark;
            formData.Contents = createInfo.Contents;
            formData.Theme = createInfo.Theme;
            formData.Style = createInfo.Style;
            formData.Description = createInfo.Description;
            formData.Remark = createInfo.Remark;
            formData.Assembly = createInfo.Assembly;
            formData.JsExtend = createInfo.JsExtend;
            formData.FormType = FormType.Custom; //1
            formData.PageType = createInfo.PageType;
            formData.Readonly = createInfo.Readonly ? 1 : 0;
            formData.RequiredMark = createInfo.RequiredMark ? 1 : 0;
            formData.ChartTheme = createInfo.ChartTheme;
            formData.TableName = createInfo.TableName;
            formData.DataSourceType = createInfo.DataSourceType;
            // The target group must exist, since its id is read next.
            formData.FormGroup = formGroupDao.GetById(createInfo.GroupId);
            formData.GroupId = formData.FormGroup.Id;
            formData.PublicExtend = createInfo.PublicExtend;
            formData.PublicCss = createInfo.PublicCss;
            formData.OnLoadBefore = createInfo.OnLoadBefore;
            formData.OnLoaded = createInfo.OnLoaded;
            formData.ConnStringKey = createInfo.ConnStringKey;
            formData.PrimaryKey = createInfo.PrimaryKey;
            formData.PublishStatus = createInfo.Status;
            formData.Resources = createInfo.Resources;

            bool isNewSetting = false;
            if (null == formSettingData)
            {
                isNewSetting = true;
                formSettingData = new FormSettingData()
                {
                    Id = formData.FormSettingId
                };
            }

            // Only a PC import fills the setting's own fields; a mobile import only stores its
            // contents in MbContents.
            if (formData.PageType == PageType.Computer)
            {
                if (isNewSetting)
                {
                    formSettingData.CreateId = formData.CreatorId;
                    formSettingData.CreateTime = formData.CreateTime;
                    formSettingData.UpdateId = formSettingData.CreateId;
                    formSettingData.UpdateTime = (System.DateTime)formData.ModifiedTime;
                    formSettingData.Theme = formData.Theme;
                    formSettingData.Style = formData.Style;
                    formSettingData.Description = formData.Description;
                    formSettingData.Assembly = formData.Assembly;
                    formSettingData.JsExtend = formData.JsExtend;
                    formSettingData.FormType = formData.FormType;
                    formSettingData.Readonly = formData.Readonly;
                    formSettingData.RequiredMark = formData.RequiredMark;
                    formSettingData.ChartTheme = formData.ChartTheme;
                    formSettingData.TableName = formData.TableName;
                    formSettingData.DataSourceType = formData.DataSourceType;
                    formSettingData.GroupId = formData.FormGroup.Id;
                    formSettingData.PublicExtend = formData.PublicExtend;
                    formSettingData.PublicCss = formData.PublicCss;
                    formSettingData.OnLoadBefore = formData.OnLoadBefore;
                    formSettingData.OnLoaded = formData.OnLoaded;
                    formSettingData.ConnStringKey = formData.ConnStringKey;
                    formSettingData.PrimaryKey = formData.PrimaryKey;
                    formSettingData.PublishStatus = formData.FormGroup.PublishStatus;
                    formSettingData.Resources = formData.Resources;

                    // Controls are only extracted when there is real content; "{}" means an empty
                    // form.
                    if (createInfo.Contents != "{}")
                    {
                        if (createInfo.FormInfo == null)
                        {
                            createInfo.FormInfo = FormHelper.ConvertFormInfo(formData);
                        }

                        string controlsJson = GetFormSettingControlsJson(createInfo.FormInfo);
                        // When the form is imported under a new id, every occurrence of the old id
                        // text in the controls JSON is replaced by plain substring replacement.
                        if (!string.IsNullOrEmpty(oldFormId) && createInfo.Id != oldFormId)
                        {
                            controlsJson = controlsJson.Replace(oldFormId, createInfo.Id);
                        }
                        formSettingData.Controls = controlsJson;
                    }
                    else
                    {
                        formSettingData.Controls = "{}";
                    }
                }

                // Set for new and existing settings alike, so reimporting a PC form replaces the
                // stored PC layout and version details.
                formSettingData.PcContents = formData.Contents;
                formSettingData.FormName = formData.FormName;
                formSettingData.FormId = formData.Id;
                formSettingData.FormVer = formData.FormVer;
                formSettingData.VerRemark = formData.VerRemark;
            }
            else
            {
                // The mobile import writes only its layout into the shared setting row.
                formSettingData.MbContents = formData.Contents;
            }

            // Insert the form row, then insert or update the setting row, then evict both cache
            // entries; database errors are rethrown, eviction errors are ignored.
            try
            {
                formDao.Insert(formData);
                if (isNewSetting)
                {
                    formSettingDao.Insert(formSettingData);
                }
                else
                {
                    formSettingDao.Update(formSettingData);
                }
                // Key formats match GetData and ConvertToFormData so the next read reloads the
                // imported data.
                try
                {
                    string cacheKeyForm = "FORMDATA-" + formData.Id + "-" + formData.FormVer.ToString() + "-" + formData.PageType.ToString();
                    string cacheKeyFormSetting = "FORMSETTINGDATA-" + formData.FormSettingId + "-" + formData.PageType.ToString();

                    Utility.FormCacheManager.Remove(cacheKeyForm);
                    Utility.FormCacheManager.Remove(cacheKeyFormSetting);
                }
                catch
                {
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return FormHelper.ConvertFormInfo(formData);
        }

        /// <summary>
        /// Overwrites an existing form row from imported data and creates or updates its setting
        /// row. If the form is already published (version above 0), the imported version and remark
        /// are replaced by the current ones, and for a PC form the development row is deleted.
        /// </summary>
        public FormInfo UpdateForImport(UserInfo userInfo, FormDTO updateInfo)
        {
            FormData formData = formDao.GetById(updateInfo.Id);
            if (null == formData)
            {
                throw new Exception(string.Format("formDao.GetByID fail,formid={0}", updateInfo.Id));
            }
            // A row without a setting id takes the import's id, or a fresh GUID that is also
            // written into the import's FormInfo.
            if (string.IsNullOrEmpty(formData.FormSettingId))
            {
                if (string.IsNullOrEmpty(updateInfo.FormSettingId))
                {
                    formData.FormSettingId = Guid.NewGuid().ToString();
                    updateInfo.FormInfo.FormSettingId = formData.FormSettingId;
                }
                else
                {
                    formData.FormSettingId = updateInfo.FormSettingId;
                }
            }
            if (string.IsNullOrEmpty(updateInfo.ConnStringKey))
            {
                updateInfo.ConnStringKey = "edoc2v5";
            }
            // Same normalization of connection key, primary key, version, remark and contents as
            // CreateForImport.
            if (updateInfo.ConnStringKey == "1")
            { //规范化旧版本导出配置
                updateInfo.ConnStringKey = "edoc2v5";
            }
            if (string.IsNullOrEmpty(updateInfo.PrimaryKey))
            {
                if (updateInfo.DataSourceType == DataSourceType.BuildIn)
                {
                    updateInfo.PrimaryKey = "Id";
                }
                else if (updateInfo.DataSourceType == DataSourceType.SQLServer || updateInfo.DataSourceType == DataSourceType.Oracle)
                {
                    updateInfo.PrimaryKey = "ID";
                }
            }
            if (updateInfo.FormVer == 0)
            {
                updateInfo.FormVer = 1;
                updateInfo.VerRemark = "v1";
            }
            if (updateInfo.PageType == PageType.Computer && string.IsNullOrEmpty(updateInfo.Remark))
            {
                updateInfo.Remark = "pc";
            }
            if (updateInfo.PageType == PageType.Mobile && string.IsNullOrEmpty(updateInfo.Remark))
            {
                updateInfo.Remark = "mobile";
            }
            if (string.IsNullOrEmpty(updateInfo.Contents))
            {
                updateInfo.Contents = "{}";
            }

            // For a mobile form a missing setting row means there is no PC form to attach to, so
            // null is returned.
            FormSettingData formSettingData = formSettingService.formSettingDao.GetById(formData.FormSettingId);
            if (formData.PageType == PageType.Mobile)
            {
                if (null == formSettingData)
                {
                    return null; //找不到相关的PC端表单
                }
            }
            // Keeps the existing published version number instead of the imported one.
            if (formData.FormVer > 0)
            {
                updateInfo.FormVer = formData.FormVer;
                updateInfo.VerRemark = formData.VerRemark;
                if (formData.PageType == PageType.Computer)
                {
                    // The development row is removed for PC forms; a later GetDataByVer with
                    // version 0 creates a new one from the current setting.
                    FormSettingData developSetting = formSettingDao.GetDevelopVerDataByFormId(formData.Id);
                    if (null != developSetting)
                    {
                        formSettingDao.Delete(developSetting);
                    }
                }
            }

            FormDTO formEntity = Mapper.Map<FormData, FormDTO>(formData);
            formData.CreatorId = updateInfo.CreatorId;
            formData.CreateTime = updateInfo.CreateTime;
            formData.ModifiedTime = DateTime.Now;
            formData.FormName = updateInfo.FormName;
            formData.Description = updateInfo.Description;
            formData.Theme = updateInfo.Theme;
            formData.JsExtend = updateInfo.JsExtend;
            formData.Style = updateInfo.Style;
            formData.Readonly = updateInfo.Readonly ? 1 : 0;
            formData.RequiredMark = updateInfo.RequiredMark ? 1 : 0;
            formData.ChartTheme = updateInfo.ChartTheme;
            formData.Remark = updateInfo.Remark;
            formData.PageType = updateInfo.PageType;
            formData.OnLoadBefore = updateInfo.OnLoadBefore;
            formData.OnLoaded = updateInfo.OnLoaded;
            formData.Contents = updateInfo.Contents;
            formData.PublicExtend = updateInfo.PublicExtend;
            formData.PublicCss = updateInfo.PublicCss;
            formData.PrimaryKey = updateInfo.PrimaryKey;
            formData.ConnStringKey = updateInfo.ConnStringKey;
            formData.FormVer = updateInfo.FormVer;
            formData.PageType = updateInfo.PageType;
            formData.VerRemark = updateInfo.VerRemark;
            formData.PublishStatus = updateInfo.Status;

            formData.DataSourceType = updateInfo.DataSourceType;
            // The target group must exist, since its id is read next.
            formData.FormGroup = formGroupDao.GetById(updateInfo.GroupId);
            formData.GroupId = formData.FormGroup.Id;
            formData.Assembly = updateInfo.Assembly;
            formData.TableName = updateInfo.TableName;
            formData.Resources = updateInfo.Resources;

            // A missing setting row is created with the row's setting id.
            bool isNewSetting = false;
            if (null == formSettingData)
            {
                isNewSetting = true;
                formSettingData = new FormSettingData()
                {
                    Id = formData.FormSettingId
                };
            }
            // PC imports overwrite every setting field, creator and times included, with values
            // from the imported form.
            if (formData.PageType == PageType.Computer)
            {
                formSettingData.CreateId = formData.CreatorId;
                formSettingData.CreateTime = formData.CreateTime;
                formSettingData.UpdateId = formSettingData.CreateId;
                formSettingData.UpdateTime = (System.DateTime)formData.ModifiedTime;
                formSettingData.Theme = formData.Theme;
                formSettingData.Style = formData.Style;
                formSettingData.Description = formData.Description;
                formSettingData.Assembly = formData.Assembly;
                formSettingData.JsExtend = formData.JsExtend;
                formSettingData.FormType = formData.FormType;
                formSettingData.Readonly = formData.Readonly;
                formSettingData.RequiredMark = formData.RequiredMark;
                formSettingData.ChartTheme = formData.ChartTheme;
                formSettingData.TableName = formData.TableName;
                formSettingData.DataSourceType = formData.DataSourceType;
                formSettingData.GroupId = formData.FormGroup.Id;
                formSettingData.PublicExtend = formData.PublicExtend;
                formSettingData.PublicCss = formData.PublicCss;
                formSettingData.OnLoadBefore = formData.OnLoadBefore;
                formSettingData.OnLoaded = formData.OnLoaded;
                formSettingData.ConnStringKey = formData.ConnStringKey;
                formSettingData.PrimaryKey = formData.PrimaryKey;
                formSettingData.PublishStatus = formData.FormGroup.PublishStatus;
                formSettingData.Resources = formData.Resources;

                // Controls are extracted only for non-empty content, using the import's FormInfo
                // or one built from the row.
                if (updateInfo.Contents != "{}")
                {
                    if (updateInfo.FormInfo == null)
                    {
                        updateInfo.FormInfo = FormHelper.ConvertFormInfo(formData);
                    }

                    string controlsJson = GetFormSettingControlsJson(updateInfo.FormInfo);
                    formSettingData.Controls = controlsJson;
                }
                else
                {
                    formSettingData.Controls = "{}";
                }
                formSettingData.PcContents = formData.Contents;
                formSettingData.FormName = formData.FormName;
                formSettingData.FormId = formData.Id;
                formSettingData.FormVer = formData.FormVer;
                formSettingData.VerRemark = formData.VerRemark;
            }
            else
            {
                formSettingData.MbContents = formData.Contents;
            }

            try
            {
                // Same write and eviction sequence as CreateForImport, but the form row is updated
                // instead of inserted.
                formDao.Update(formData);
                if (isNewSetting)
                {
                    formSettingDao.Insert(formSettingData);
                }
                else
                {
                    formSettingDao.Update(formSettingData);
                }
                try
                {
                    string cacheKeyForm = "FORMDATA-" + formData.Id + "-" + formData.FormVer.ToString() + "-" + formData.PageType.ToString();
                    string cacheKeyFormSetting = "FORMSETTINGDATA-" + formData.FormSettingId + "-" + formData.PageType.ToString();

                    Utility.FormCacheManager.Remove(cacheKeyForm);
                    Utility.FormCacheManager.Remove(cacheKeyFormSetting);
                }
                catch
                {
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return FormHelper.ConvertFormInfo(formData);
        }

        //数据实体转换
        private void ConvertToFormData(FormData formData)
        {
            // Copies the fields of the form's setting row onto the form row, the step that makes a
            // form row show a particular version. The setting comes from the cache when present,
            // otherwise from the DAO; a null form or a missing setting row returns early.
            if (null == formData)
            {
                return;
            }

            FormSettingData settingData = null;
            // Key per setting id and terminal, for example "FORMSETTINGDATA-s1-Mobile"; PC and
            // mobile keep separate entries because their reconciled contents differ.
            string cacheKeyFormSetting = "FORMSETTINGDATA-" + formData.FormSettingId + "-" + formData.PageType.ToString();
            // A cached setting already holds reconciled contents, so the reconciliation further
            // down is skipped on a hit.
            FormSettingData formSetting = (FormSettingData)Utility.FormCacheManager.Get(cacheKeyFormSetting);
            if (formSetting != null)
            {
                settingData = TransExpV2<FormSettingData, FormSettingData>.Trans(formSetting);
            }
            else
            {
                settingData = formSettingService.formSettingDao.GetById(formData.FormSettingId);
            }
            // Without a setting row only the fallback connection key and an "Id" primary key are
            // applied; all other fields keep the form row's values.
            if (settingData == null)
            {
                if (string.IsNullOrEmpty(formData.ConnStringKey))
                {
                    formData.ConnStringKey = "edoc2v5";
                }
                if (string.IsNullOrEmpty(formData.PrimaryKey))
                {
                    formData.PrimaryKey = "Id";
                }
                return;
            }
            if (string.IsNullOrEmpty(settingData.ConnStringKey))
            {
                settingData.ConnStringKey = "edoc2v5";
            }
            // Same defaults as elsewhere: "Id" for built-in sources, "ID" for SQL Server and
            // Oracle.
            if (string.IsNullOrEmpty(settingData.PrimaryKey))
            {
                if (settingData.DataSourceType == DataSourceType.BuildIn)
                {
                    settingData.PrimaryKey = "Id";
                }
                else if (settingData.DataSourceType == DataSourceType.SQLServer || settingData.DataSourceType == DataSourceType.Oracle)
                {
                    settingData.PrimaryKey = "ID";
                }
            }

            formData.FormName = settingData.FormName;
            formData.Description = settingData.Description;
            formData.FormType = settingData.FormType;
            // FormVer and VerRemark come from the setting, which is why GetData rebuilds its cache
            // key after this call.
            formData.FormVer = settingData.FormVer;
            formData.VerRemark = settingData.VerRemark;

            formData.Readonly = settingData.Readonly;
            formData.RequiredMark = settingData.RequiredMark;
            formData.ChartTheme = settingData.ChartTheme;
            formData.Style = settingData.Style;
            formData.Theme = settingData.Theme;
            formData.Assembly = settingData.Assembly;
            formData.Resources = settingData.Resources;
            formData.JsExtend = settingData.JsExtend;
            // Publish status and group id also come from the setting, so a form row's own values
            // are replaced by whatever the setting holds.
            formData.PublishStatus = settingData.PublishStatus;
            formData.GroupId = settingData.GroupId;
            formData.DataSourceType = settingData.DataSourceType;
            formData.FormType = settingData.FormType;

            formData.TableName = settingData.TableName;
            if (string.IsNullOrEmpty(formData.TableName))
            {
                formData.TableName = "";
            }
            formData.ConnStringKey = settingData.ConnStringKey;
            formData.PrimaryKey = settingData.PrimaryKey;

            formData.PublicExtend = settingData.PublicExtend;
            formData.PublicCss = settingData.PublicCss;
            formData.OnLoaded = settingData.OnLoaded;
            formData.OnLoadBefore = settingData.OnLoadBefore;
            formData.CreateTime = settingData.CreateTime;
            formData.ModifiedTime = settingData.UpdateTime;

            // The terminal decides which layout column is used; empty layouts become "{}".
            if (formData.PageType == PageType.Mobile)
            {
                formData.Contents = settingData.MbContents;
            }
            else
            {
                formData.Contents = settingData.PcContents;
            }
            if (string.IsNullOrEmpty(formData.Contents))
            {
                formData.Contents = "{}";
            }

            // Reconcile the layout with the setting's Controls dictionary, unless the setting is
            // already cached.
            if (!Utility.FormCacheManager.ContainsKey(cacheKeyFormSetting))
            {
                Dictionary<string, ControlInfo> controlDic = null;
                // A null Controls value gives an empty dictionary, so every control in the layout
                // is then removed.
                if (settingData.Controls == null)
                {
                    controlDic = new Dictionary<string, ControlInfo>();
                }
                else
                {
                    controlDic = JsonConvert.DeserializeObject<Dictionary<string, ControlInfo>>(settingData.Controls);
                }
                FormInfo formInfoInner = FormHelper.ConvertFormInfo(formData);
                IList<ControlInfo> controls = formInfoInner.GetControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    ControlInfo tempControl = controls[i];
                    string controlId = tempControl.Id;
                    // A control listed in Controls takes that entry's type and settings; the
                    // layout only supplies position.
                    if (controlDic.Keys.Contains(controlId))
                    {
                        ControlInfo settingConInfo = controlDic[controlId];
                        tempControl.ControlType = settingConInfo.ControlType;
                        tempControl.Id = controlId;

                        tempControl.Setting = settingConInfo.Setting;
                    }
                    else
                    {
                        // A control in the layout but not in Controls is removed from the layout.
                        formInfoInner.RemoveControl(tempControl.Id);
                    }
                }

                // The reconciled layout replaces Contents on the form row.
                formData.Contents = JsonConvert.SerializeObject(formInfoInner);
                // Only published settings store the reconciled layout and are cached, for fifteen
                // minutes; development settings are reconciled again on every read.
                if (settingData.FormVer != 0)
                {
                    if (formData.PageType == PageType.Mobile)
                    {
                        settingData.MbContents = formData.Contents;
                    }
                    else
                    {
                        settingData.PcContents = formData.Contents;
                    }

                    // Checked again because another request may have cached the same setting
                    // meanwhile.
                    if (!Utility.FormCacheManager.ContainsKey(cacheKeyFormSetting))
                    {
                        Utility.FormCacheManager.Add(cacheKeyFormSetting, settingData,
                            new ExpirationCacheDependency(TimeSpan.FromMinutes(15)));
                    }
                }
            }
        }

        //更新
        private FormData FillFormData(FormDTO sourceFormDto, FormData formData)
        {

            // Normalizes the DTO in place (fallback connection key, default primary key) and
            // copies its editable fields onto formData. Id, setting id, version and creator are
            // not touched. Publish status comes from the DTO's group, not the DTO, and is written
            // back into the DTO's Status.
            if (string.IsNullOrEmpty(sourceFormDto.ConnStringKey))
            {
                sourceFormDto.ConnStringKey = "edoc2v5";
            }
            if (string.IsNullOrEmpty(sourceFormDto.PrimaryKey))
            {
                if (sourceFormDto.DataSourceType == DataSourceType.BuildIn)
                {
                    sourceFormDto.PrimaryKey = "Id";
                }
                else if (sourceFormDto.DataSourceType == DataSourceType.SQLServer || sourceFormDto.DataSourceType == DataSourceType.Oracle)
                {
                    sourceFormDto.PrimaryKey = "ID";
                }
            }

            // The modification time is always set to now.
            formData.ModifiedTime = DateTime.Now;
            formData.FormName = sourceFormDto.FormName;
            formData.Description = sourceFormDto.Description;
            formData.Theme = sourceFormDto.Theme;
            formData.JsExtend = sourceFormDto.JsExtend;
            formData.Style = sourceFormDto.Style;
            formData.Readonly = sourceFormDto.Readonly ? 1 : 0;
            formData.RequiredMark = sourceFormDto.RequiredMark ? 1 : 0;
            formData.ChartTheme = sourceFormDto.ChartTheme;
            formData.Remark = sourceFormDto.Remark;
            formData.PageType = sourceFormDto.PageType;
            formData.OnLoadBefore = sourceFormDto.OnLoadBefore;
            formData.OnLoaded = sourceFormDto.OnLoaded;
            formData.PublicExtend = sourceFormDto.PublicExtend;
            formData.PublicCss = sourceFormDto.PublicCss;
            formData.Contents = sourceFormDto.Contents;
            formData.PrimaryKey = sourceFormDto.PrimaryKey;
            formData.ConnStringKey = sourceFormDto.ConnStringKey;
            formData.Resources = sourceFormDto.Resources;

            formData.DataSourceType = sourceFormDto.DataSourceType;
            // The group must exist, since its id and publish status are read right away.
            formData.FormGroup = formGroupDao.GetById(sourceFormDto.GroupId);
            formData.GroupId = formData.FormGroup.Id;
            formData.PublishStatus = formData.FormGroup.PublishStatus;
            sourceFormDto.Status = formData.FormGroup.PublishStatus;
            // Form type is always Custom, whatever the DTO says.
            formData.FormType = FormType.Custom; //1
            formData.Assembly = sourceFormDto.Assembly;
            formData.TableName = sourceFormDto.TableName;

            return formData;
        }

        //更新
        private FormSettingData FillFormSettingData(FormDTO sourceFormDto, FormData formData, FormSettingData formSettingData)
        {
            // Copies the DTO's design onto a setting row and rebuilds its Controls dictionary.
            // Group and form type come from the filled form row, contents go to MbContents or
            // PcContents by the DTO's page type, and "{}" content or no controls gives a Controls
            // value of "{}".
            formSettingData.FormType = formData.FormType;
            formSettingData.GroupId = formData.FormGroup.Id;
            formSettingData.PublishStatus = formData.FormGroup.PublishStatus;

            formSettingData.Assembly = sourceFormDto.Assembly;
            formSettingData.TableName = sourceFormDto.TableName;
            formSettingData.PublicExtend = sourceFormDto.PublicExtend;
            formSettingData.PublicCss = sourceFormDto.PublicCss;
            formSettingData.OnLoadBefore = sourceFormDto.OnLoadBefore;
            formSettingData.OnLoaded = sourceFormDto.OnLoaded;
            formSettingData.ConnStringKey = sourceFormDto.ConnStringKey;
            formSettingData.PrimaryKey = sourceFormDto.PrimaryKey;
            formSettingData.DataSourceType = sourceFormDto.DataSourceType;

            formSettingData.FormName = sourceFormDto.FormName;
            formSettingData.Theme = sourceFormDto.Theme;
            formSettingData.Style = sourceFormDto.Style;
            formSettingData.Readonly = sourceFormDto.Readonly ? 1 : 0;
            formSettingData.RequiredMark = sourceFormDto.RequiredMark ? 1 : 0;
            formSettingData.ChartTheme = sourceFormDto.ChartTheme;
            formSettingData.JsExtend = sourceFormDto.JsExtend;
            formSettingData.Description = sourceFormDto.Description;
            formSettingData.Resources = sourceFormDto.Resources;
            // Only the column for the DTO's terminal is written; the other terminal's layout on
            // the same row is kept.
            if (sourceFormDto.PageType == PageType.Mobile)
            {
                formSettingData.MbContents = sourceFormDto.Contents;
            }
            else
            {
                formSettingData.PcContents = sourceFormDto.Contents;
            }

            if (sourceFormDto.Contents != "{}")
            {
                Dictionary<string, ControlInfo> controlDic = new Dictionary<string, ControlInfo>();
                // Without a FormInfo one is built from the form row, whose Contents FillFormData
                // took from the DTO.
                if (sourceFormDto.FormInfo == null)
                {
                    sourceFormDto.FormInfo = FormHelper.ConvertFormInfo(formData);
                }
                IList<ControlInfo> controls = sourceFormDto.FormInfo.GetControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    ControlInfo tempControl = controls[i];
                    string controlId = tempControl.Id;
                    // Keyed by control id with the first occurrence winning: controls a, b and
                    // another a keep the first a and b.
                    if (!controlDic.Keys.Contains(controlId))
                    {
                        controlDic.Add(controlId, tempControl);
                    }
                }
                if (controlDic.Any())
                {
                    formSettingData.Controls = JsonConvert.SerializeObject(controlDic);
                }
                else
                {
                    formSettingData.Controls = "{}";
                }
            }
            else
            {
                formSettingData.Controls = "{}";
            }
            return formSettingData;
        }

        /// <summary>
        /// Like FillFormSettingData, but the Controls dictionary is built from the master DTO's
        /// controls and filtered by selected field lists. Controls without a field name are always
        /// kept; list-grid controls among them have their column configuration cut down to the
        /// selected list fields. Controls with a field name are kept only when that name is in
        /// fields.
        /// </summary>
        private FormSettingData FillFormSettingDataByMaster_EDRMS(FormDTO masterFormDto, FormDTO sourceFormDto, FormData formData
            , FormSettingData formSettingData, string fields = "", string listFields = "")
        {
            // The master DTO must have a FormInfo, since its controls are read immediately.
            IList<ControlInfo> masterControls = masterFormDto.FormInfo.GetControls();
            List<string> selectedFields = new List<string>();
            List<string> selectedListFields = new List<string>();
            // Both lists are comma-separated and empty entries are dropped, so "Name,,Age" selects
            // "Name" and "Age".
            if (!string.IsNullOrEmpty(fields))
            {
                string[] fieldsArr = fields.Split(",");
                foreach (string t in fieldsArr)
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        selectedFields.Add(t);
                    }
                }
            }
            if (!string.IsNullOrEmpty(listFields))
            {
                string[] fieldsArr = listFields.Split(",");
                foreach (string t in fieldsArr)
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        selectedListFields.Add(t);
                    }
                }
            }
            // The fields copied below are the same as in FillFormSettingData; only the Controls
            // step differs.
            formSettingData.FormType = formData.FormType;
            formSettingData.GroupId = formData.FormGroup.Id;
            formSettingData.PublishStatus = formData.FormGroup.PublishStatus;

            formSettingData.Assembly = sourceFormDto.Assembly;
            formSettingData.TableName = sourceFormDto.TableName;
            formSettingData.PublicExtend = sourceFormDto.PublicExtend;
            formSettingData.PublicCss = sourceFormDto.PublicCss;
            formSettingData.OnLoadBefore = sourceFormDto.OnLoadBefore;
            formSettingData.OnLoaded = sourceFormDto.OnLoaded;
            formSettingData.ConnStringKey = sourceFormDto.ConnStringKey;
            formSettingData.PrimaryKey = sourceFormDto.PrimaryKey;
            formSettingData.DataSourceType = sourceFormDto.DataSourceType;

            formSettingData.FormName = sourceFormDto.FormName;
            formSettingData.Theme = sourceFormDto.Theme;
            formSettingData.Style = sourceFormDto.Style;
            formSettingData.Readonly = sourceFormDto.Readonly ? 1 : 0;
            formSettingData.RequiredMark = sourceFormDto.RequiredMark ? 1 : 0;
            formSettingData.ChartTheme = sourceFormDto.ChartTheme;
            formSettingData.JsExtend = sourceFormDto.JsExtend;
            formSettingData.Description = sourceFormDto.Description;
            formSettingData.Resources = sourceFormDto.Resources;
            if (sourceFormDto.PageType == PageType.Mobile)
            {
                formSettingData.MbContents = sourceFormDto.Contents;
            }
            else
            {
                formSettingData.PcContents = sourceFormDto.Contents;
            }

            if (sourceFormDto.Contents != "{}")
            {
                Dictionary<string, ControlInfo> controlDic = new Dictionary<string, ControlInfo>();
                if (sourceFormDto.FormInfo == null)
                {
                    sourceFormDto.FormInfo = FormHelper.ConvertFormInfo(formData);
                }
                // The master's controls are used when available, otherwise the source DTO's own.
                IList<ControlInfo> controls = null;
                if (masterControls != null)
                {
                    controls = masterControls;
                }
                else
                {
                    controls = sourceFormDto.FormInfo.GetControls();
                }
                if (controls != null)
                {
                    for (int i = 0; i < controls.Count; i++)
                    {
                        ControlInfo tempControl = controls[i];
                        string controlId = tempControl.Id;
                        if (!controlDic.Keys.Contains(controlId))
                        {
                            // An empty field name marks a control not bound to a column of the
                            // form table, such as a grid or layout element.
                            if (string.IsNullOrEmpty(tempControl.FiledName))
                            {
                                //子表处理
                                if (tempControl.ControlType == "edoc2ListGrid")
                                {
                                    // The grid's column list lives in a setting property with id
                                    // "config" holding JSON.
                                    PropertyInfo configPropertyInfo = null;
                                    foreach (var prop in tempControl.Setting)
                                    {
                                        if (prop.id == "config")
                                        {
                                            configPropertyInfo = prop;
                                            break;
                                        }
                                    }
                                    if (null != configPropertyInfo)
                                    {
                                        // The config JSON is parsed dynamically and its Fields
                                        // collection is rebuilt with only the allowed columns.
                                        dynamic configValue = JObject.Parse(configPropertyInfo.value);
                                        var configFields = configValue.Fields;
                                        JArray finalFields = new JArray();
                                        foreach (var tempField in configFields)
                                        {
                                            string loadField = (string)tempField.Value.field;
                                            // A column stays when its field is in listFields or is
                                            // one of ID, createTime and modifiedTime, which are
                                            // kept regardless of the selection.
                                            if (selectedListFields.Contains(loadField) || loadField == "ID" || loadField == "createTime" || loadField == "modifiedTime")
                                            {
                                                finalFields.Add(tempField);
                                            }
                                        }
                                        // The filtered config is serialized back into the same
                                        // property so it is part of the Controls JSON.
                                        configValue.Fields = finalFields;
                                        string configValueJsonStr = JsonConvert.SerializeObject(configValue);
                                        configPropertyInfo.value = configValueJsonStr;
                                    }
                                }

                                // Unbound controls are kept whether or not they were filtered.
                                controlDic.Add(controlId, tempControl);
                            }
                            else if (selectedFields.Contains(tempControl.FiledName))
                            {
                                controlDic.Add(controlId, tempControl);
                            }
                        }
                    }
                }
                if (controlDic.Any())
                {
                    formSettingData.Controls = JsonConvert.SerializeObject(controlDic);
                }
                else
                {
                    formSettingData.Controls = "{}";
                }
            }
            else
            {
                formSettingData.Controls = "{}";
            }
            return formSettingData;
        }

        /// <summary>
        /// Copies only the four script and style hook fields; everything else on the setting row is
        /// left as stored.
        /// </summary>
        private FormSettingData FillFormSettingDataByExtendCode_EDRMS(FormDTO sourceFormDto
            , FormSettingData formSettingData)
        {
            formSettingData.PublicExtend = sourceFormDto.PublicExtend;
            formSettingData.PublicCss = sourceFormDto.PublicCss;
            formSettingData.OnLoadBefore = sourceFormDto.OnLoadBefore;
            formSettingData.OnLoaded = sourceFormDto.OnLoaded;
            return formSettingData;
        }

        /// <summary>
        /// Stores the source DTO's design on the setting row, but for each non-master-slave control
        /// found in the master DTO with the same identity, the source control takes the master's
        /// settings. The source decides which controls exist and the master supplies settings for
        /// the matching ones.
        /// </summary>
        private FormSettingData FillFormSettingDataByCompare_EDRMS(FormDTO masterFormDto, FormDTO sourceFormDto
            , FormSettingData formSettingData)
        {
            // Both DTOs must carry a FormInfo, since their controls are read immediately.
            IList<ControlInfo> masterControls = masterFormDto.FormInfo.GetControls();
            IList<ControlInfo> controls = sourceFormDto.FormInfo.GetControls();

            formSettingData.Assembly = sourceFormDto.Assembly;
            formSettingData.TableName = sourceFormDto.TableName;
            formSettingData.PublicExtend = sourceFormDto.PublicExtend;
            formSettingData.PublicCss = sourceFormDto.PublicCss;
            formSettingData.OnLoadBefore = sourceFormDto.OnLoadBefore;
            formSettingData.OnLoaded = sourceFormDto.OnLoaded;
            formSettingData.ConnStringKey = sourceFormDto.ConnStringKey;
            formSettingData.PrimaryKey = sourceFormDto.PrimaryKey;
            formSettingData.DataSourceType = sourceFormDto.DataSourceType;

            formSettingData.FormName = sourceFormDto.FormName;
            formSettingData.Theme = sourceFormDto.Theme;
            formSettingData.Style = sourceFormDto.Style;
            formSettingData.Readonly = sourceFormDto.Readonly ? 1 : 0;
            formSettingData.RequiredMark = sourceFormDto.RequiredMark ? 1 : 0;
            formSettingData.ChartTheme = sourceFormDto.ChartTheme;
            formSettingData.JsExtend = sourceFormDto.JsExtend;
            formSettingData.Description = sourceFormDto.Description;
            formSettingData.Resources = sourceFormDto.Resources;
            if (sourceFormDto.PageType == PageType.Mobile)
            {
                formSettingData.MbContents = sourceFormDto.Contents;
            }
            else
            {
                formSettingData.PcContents = sourceFormDto.Contents;
            }

            // As in FillFormSettingData, "{}" content stores an empty Controls value.
            if (sourceFormDto.Contents != "{}")
            {
                Dictionary<string, ControlInfo> controlDic = new Dictionary<string, ControlInfo>();
                if (controls != null)
                {
                    for (int i = 0; i < controls.Count; i++)
                    {
                        ControlInfo tempControl = controls[i];
                        string controlId = tempControl.Id;
                        // Duplicate ids keep their first occurrence; the master lookup below only
                        // runs for that first one.
                        if (!controlDic.Keys.Contains(controlId))
                        {
                            controlDic.Add(controlId, tempControl);
                            ControlInfo findControl = null;
                            // Master-slave controls keep their own settings.
                            if (tempControl.ControlType != ControlType.MasterSlave.ToString())
                            {
                                // A control with a field name must match id, type, ControlId and
                                // field name; one without must match id, type and ControlId.
                                if (!string.IsNullOrEmpty(tempControl.FiledName))
                                {
                                    for (int j = 0; j < masterControls.Count; j++)
                                    {
                                        if (masterControls[j].Id == tempControl.Id
                                            && masterControls[j].ControlType == tempControl.ControlType
                                            && masterControls[j].ControlId == tempControl.ControlId
                                            && masterControls[j].FiledName == tempControl.FiledName)
                                        {
                                            findControl = masterControls[j];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < masterControls.Count; j++)
                                    {
                                        if (masterControls[j].Id == tempControl.Id
                                            && masterControls[j].ControlType == tempControl.ControlType
                                            && masterControls[j].ControlId == tempControl.ControlId)
                                        {
                                            findControl = masterControls[j];
                                            break;
                                        }
                                    }
                                }
                                if (null != findControl)
                                {
                                    // The source control's settings are replaced by the master's,
                                    // and the dictionary already holds that source control, so the
                                    // serialized Controls carries the master settings.
                                    tempControl.Setting = findControl.Setting;
                                }
                            }
                        }
                    }
                }
                if (controlDic.Any())
                {
                    formSettingData.Controls = JsonConvert.SerializeObject(controlDic);
                }
                else
                {
                    formSettingData.Controls = "{}";
                }
            }
            else
            {
                formSettingData.Controls = "{}";
            }
            return formSettingData;
        }


        /// <summary>
        /// Creates and stores a setting row for a PC form that has none, or whose setting id points
        /// to nothing. The form row is normalized, copied into the new setting row with its layout
        /// as PcContents and its Controls, and then updated so it carries the setting id and
        /// defaults.
        /// </summary>
        private void FixedNoFormSettingData(FormData formData)
        {
            // Mobile forms depend on the PC form's setting row and never get one of their own
            // here.
            if (formData.PageType == PageType.Mobile)
            {
                return; //移动端表单不自动添加formsetting
            }

            // The form's setting row is read here; it is read again in ConvertToFormData right
            // after.
            if (string.IsNullOrEmpty(formData.FormSettingId) || formSettingService.formSettingDao.GetById(formData.FormSettingId) == null)
            {
                FormSettingData settingData = new FormSettingData();
                // A missing id gets a GUID; an id that points to nothing is reused so the new row
                // matches it.
                if (string.IsNullOrEmpty(formData.FormSettingId))
                {
                    formData.FormSettingId = Guid.NewGuid().ToString();
                }

                if (string.IsNullOrEmpty(formData.ConnStringKey))
                {
                    formData.ConnStringKey = "edoc2v5";
                }
                if (string.IsNullOrEmpty(formData.PrimaryKey))
                {
                    if (formData.DataSourceType == DataSourceType.BuildIn)
                    {
                        formData.PrimaryKey = "Id";
                    }
                    else if (formData.DataSourceType == DataSourceType.SQLServer || formData.DataSourceType == DataSourceType.Oracle)
                    {
                        formData.PrimaryKey = "ID";
                    }
                }
                // A version of 0 becomes 1, so the generated row is a published version, not the
                // development one.
                if (formData.FormVer == 0)
                {
                    formData.FormVer = 1;
                }
                if (formData.PageType == PageType.Computer && string.IsNullOrEmpty(formData.Remark))
                {
                    formData.Remark = "pc";
                }
                if (formData.PageType == PageType.Mobile && string.IsNullOrEmpty(formData.Remark))
                {
                    formData.Remark = "mobile";
                }
                if (string.IsNullOrEmpty(formData.Contents))
                {
                    formData.Contents = "{}";
                }

                // The form row must have its FormGroup loaded, since group id and publish status
                // are read from it.
                settingData.Id = formData.FormSettingId;
                settingData.FormId = formData.Id;
                settingData.FormVer = formData.FormVer;
                settingData.VerRemark = formData.VerRemark;
                settingData.CreateId = formData.CreatorId;
                settingData.CreateTime = formData.CreateTime;
                settingData.UpdateId = formData.CreatorId;
                settingData.UpdateTime = formData.CreateTime;
                settingData.FormType = formData.FormType;
                settingData.Assembly = formData.Assembly;
                settingData.PublicExtend = formData.PublicExtend;
                settingData.PublicCss = formData.PublicCss;
                settingData.OnLoadBefore = formData.OnLoadBefore;
                settingData.OnLoaded = formData.OnLoaded;
                settingData.GroupId = formData.FormGroup.Id;
                settingData.PublishStatus = formData.FormGroup.PublishStatus;
                settingData.FormName = formData.FormName;
                settingData.ConnStringKey = formData.ConnStringKey;
                settingData.DataSourceType = formData.DataSourceType;
                settingData.TableName = formData.TableName;
                settingData.PrimaryKey = formData.PrimaryKey;
                settingData.Style = formData.Style;
                settingData.Theme = formData.Theme;
                settingData.Resources = formData.Resources;
                settingData.Readonly = formData.Readonly;
                settingData.RequiredMark = formData.RequiredMark;
                settingData.ChartTheme = formData.ChartTheme;
                settingData.Description = formData.Description;
                settingData.FormType = formData.FormType;
                settingData.JsExtend = formData.JsExtend;

                settingData.PcContents = formData.Contents;
                // Controls come from the layout unless it is empty, in which case "{}" is stored.
                if (formData.Contents != "{}")
                {
                    FormInfo formInfoInner = FormHelper.ConvertFormInfo(formData);
                    settingData.Controls = GetFormSettingControlsJson(formInfoInner);
                }
                else
                {
                    settingData.Controls = "{}";
                }

                // Inserts the setting row first, then saves the form row so the stored row carries
                // the setting id; failures are rethrown.
                try
                {
                    formSettingDao.Insert(settingData);
                    formDao.Update(formData);
                }
                catch (Exception exc)
                {

                    throw exc;
                }
            }
        }

        /// <summary>
        /// 获取某一个FormInfo序列化后的formSetting中的controlsjson字符串
        /// </summary>
        /// <param name="formInfo"></param>
        /// <returns></returns>
        private string GetFormSettingControlsJson(FormInfo formInfo)
        {
            // Serializes the form's controls as a dictionary keyed by control id, first occurrence
            // winning on duplicate ids; a form without controls gives "{}".
            Dictionary<string, ControlInfo> controlDic = new Dictionary<string, ControlInfo>();
            IList<ControlInfo> controls = formInfo.GetControls();
            for (int i = 0; i < controls.Count; i++)
            {
                ControlInfo tempControl = controls[i];
                string controlId = tempControl.Id;
                if (!controlDic.Keys.Contains(controlId))
                {
                    controlDic.Add(controlId, tempControl);
                }
            }
            if (controlDic.Any())
            {
                return JsonConvert.SerializeObject(controlDic);
            }
            else
            {
                return "{}";
            }
        }

        /// <summary>
        /// Makes a development setting row for a PC form id by cloning the setting the form row
        /// points at. Returns the new row's id, or the id of a development row that already exists.
        /// </summary>
        private string CreateDevelopVerFormSetting(FormData formData, string pcFormId)
        {
            // A PC form whose setting row is missing gets one first, since the clone below reads
            // it.
            if (formSettingDao.GetById(formData.FormSettingId) == null)
            {
                this.FixedNoFormSettingData(formData);
            }

            // The clone gets a new GUID, version 0, remark "develop" and the current user as
            // updater, or an empty id when there is none.
            FormSettingData mainFormSetting = TransExpV2<FormSettingData, FormSettingData>.Trans(formSettingDao.GetById(formData.FormSettingId));
            mainFormSetting.Id = System.Guid.NewGuid().ToString();
            mainFormSetting.FormVer = 0;
            mainFormSetting.VerRemark = "develop";
            mainFormSetting.UpdateId = null != Utility.CurrentUser ? Utility.CurrentUser.ID : "";
            mainFormSetting.UpdateTime = DateTime.Now;

            // Checked once more before inserting; an existing development row's id is returned
            // instead.
            string developSettingId = formSettingDao.GetIdByFormIdAndFormVer(pcFormId, 0);
            if (string.IsNullOrEmpty(developSettingId))
            {
                formSettingService.formSettingDao.Insert(mainFormSetting);
                return mainFormSetting.Id;
            }
            else
            {
                return developSettingId;
            }
        }

        #endregion
        #region almost never called methods

        /// <summary>
        /// 以pc端表的最新配置生成移动端的表单
        /// </summary>
        /// <param name="pcPublishFormDto"></param>
        /// <returns></returns>
        private FormInfo CreateMobile(MelvoZa.Dto.Org.UserInfo userInfo, FormDTO pcPublishFormDto, FormDTO pcDevelopFormDto)
        {
            // Builds a mobile form from the two PC versions: a layout merged from the current
            // (published) PC version and one from the development version. A single mobile form
            // row is inserted; the published layout goes into MbContents of the PC's current
            // setting row and the development layout into MbContents of the development setting
            // row.
            var pcControls = pcPublishFormDto.FormInfo.GetControls();
            //单独一个formid对应移动表单
            FormInfo mobilePublishInfo = new FormInfo
            {
                Assembly = pcPublishFormDto.Assembly,
                CreateTime = DateTime.Now,
                CreatorId = Utility.CurrentUser.ID,
                DataSourceType = pcPublishFormDto.DataSourceType,
                FormSettingId = pcPublishFormDto.FormSettingId,
                FormVer = pcPublishFormDto.FormVer,
                VerRemark = pcPublishFormDto.VerRemark,
                GroupId = pcPublishFormDto.GroupId,
                Id = DateTime.Now.ToString("yyMMddHHmmss"),
                RootGroupId = pcPublishFormDto.RootId,
                Status = pcPublishFormDto.Status,
                TableName = pcPublishFormDto.TableName,
                Style = pcPublishFormDto.Style,
                Readonly = pcPublishFormDto.Readonly,
                RequiredMark = pcPublishFormDto.RequiredMark,
                ChartTheme = pcPublishFormDto.ChartTheme,
                FormName = pcPublishFormDto.FormName,
                ModifiedTime = DateTime.Now,
                JsExtend = string.Empty,
                PageType = PageType.Mobile,
                ConnStringKey = pcPublishFormDto.ConnStringKey,
                PrimaryKey = pcPublishFormDto.PrimaryKey,
                Description = pcPublishFormDto.Description,
                Resources = pcPublishFormDto.Resources,
                Theme = pcPublishFormDto.Theme
            };

            // The development-based FormInfo is built the same way, only from the development DTO.
            var pcControlsDev = pcDevelopFormDto.FormInfo.GetControls();
            //单独一个formid对应移动表单
            FormInfo mobileDevelopInfo = new FormInfo
            {
                Assembly = pcDevelopFormDto.Assembly,
                CreateTime = DateTime.Now,
                CreatorId = Utility.CurrentUser.ID,
                DataSourceType = pcDevelopFormDto.DataSourceType,
                FormSettingId = pcDevelopFormDto.FormSettingId,
                FormVer = pcDevelopFormDto.FormVer,
                VerRemark = pcDevelopFormDto.VerRemark,
                GroupId = pcDevelopFormDto.GroupId,
                Id = DateTime.Now.ToString("yyMMddHHmmss"),
                RootGroupId = pcDevelopFormDto.RootId,
                Status = pcDevelopFormDto.Status,
                TableName = pcDevelopFormDto.TableName,
                Style = pcDevelopFormDto.Style,
                Readonly = pcDevelopFormDto.Readonly,
                RequiredMark = pcDevelopFormDto.RequiredMark,
                ChartTheme = pcDevelopFormDto.ChartTheme,
                FormName = pcDevelopFormDto.FormName,
                ModifiedTime = DateTime.Now,
                JsExtend = string.Empty,
                PageType = PageType.Mobile,
                ConnStringKey = pcDevelopFormDto.ConnStringKey,
                PrimaryKey = pcDevelopFormDto.PrimaryKey,
                Description = pcDevelopFormDto.Description,
                Resources = pcDevelopFormDto.Resources,
                Theme = pcDevelopFormDto.Theme
            };

            // The stored mobile row is built from the published info but takes its Contents from
            // the development layout below.
            var formItem = new FormData
            {
                Id = mobilePublishInfo.Id,
                GroupId = mobilePublishInfo.GroupId,
                FormGroup = formGroupDao.GetById(mobilePublishInfo.GroupId),
                Theme = mobilePublishInfo.Theme,
                Style = mobilePublishInfo.Style,
                Description = mobilePublishInfo.Description,
                Assembly = mobilePublishInfo.Assembly,
                JsExtend = mobilePublishInfo.JsExtend,
                FormType = FormType.Custom,
                FormName = mobilePublishInfo.FormName,
                CreateTime = mobilePublishInfo.CreateTime,
                ModifiedTime = mobilePublishInfo.ModifiedTime,
                PageType = mobilePublishInfo.PageType,
                FormSettingId = mobilePublishInfo.FormSettingId,
                FormVer = mobilePublishInfo.FormVer,
                VerRemark = mobilePublishInfo.VerRemark,
                CreatorId = mobilePublishInfo.CreatorId,
                TableName = mobilePublishInfo.TableName,
                DataSourceType = mobilePublishInfo.DataSourceType,
                PublishStatus = mobilePublishInfo.Status,
                ConnStringKey = mobilePublishInfo.ConnStringKey,
                PrimaryKey = mobilePublishInfo.PrimaryKey,
                Resources = pcPublishFormDto.Resources,
                Remark = "mobile"
            };

            //pc formcontrols 的 永远在下面添加
            FormHelper.MergeBlockToMobile(pcPublishFormDto.FormInfo, mobilePublishInfo);
            // MergeBlockToMobile fills each mobile FormInfo's layout from the matching PC
            // FormInfo.
            FormHelper.MergeBlockToMobile(pcDevelopFormDto.FormInfo, mobileDevelopInfo);

            // The mobile row shares the PC setting id, so this setting row stores both layouts.
            var formSetting = formSettingDao.GetById(formItem.FormSettingId);
            formSetting.MbContents = JsonConvert.SerializeObject(mobilePublishInfo);

            // The development row is found by the PC form id and must exist.
            var formSettingDevelop = formSettingDao.GetDevelopVerDataByFormId(pcDevelopFormDto.Id);
            formSettingDevelop.MbContents = JsonConvert.SerializeObject(mobileDevelopInfo);

            // The new mobile row starts with the development layout, and its id is a twelve-digit
            // timestamp with two digits each for year, month, day, hour, minute and second.
            formItem.Contents = formSettingDevelop.MbContents;

            // Inserts the mobile row, then updates both setting rows; failures are rethrown.
            try
            {
                formDao.Insert(formItem);

                formSettingDao.Update(formSetting);
                formSettingDao.Update(formSettingDevelop);
            }
            catch (Exception exc)
            {
                throw exc;
            }

            // Writes the "add form" log for the new mobile row.
            Created(formItem);

            return mobilePublishInfo;
        }

        /// <summary>
        /// Writes a log entry with code 32 and "modify form" text, mapped from the snapshot DTO.
        /// </summary>
        private void Updated(FormDTO snapshotInfo, FormDTO updateInfo)
        {
            EFormOperationLogData log = Mapper.Map<FormDTO, EFormOperationLogData>(snapshotInfo);
            log.OptType = 32;
            log.OptContent = "modify form " + snapshotInfo.FormName;
            EFormOperationLogProvider.WriteLog(log);
        }

        /// <summary>
        /// Writes a log entry with code 16 and "add form" text, timestamped "yyyy-MM-dd HH:mm:ss",
        /// mapped from the form row.
        /// </summary>
        private void Created(FormData formData)
        {
            EFormOperationLogData log = Mapper.Map<FormData, EFormOperationLogData>(formData);
            log.OptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            log.OptType = 16;
            log.OptContent = "add form " + formData.FormName;
            EFormOperationLogProvider.WriteLog(log);
        }

        #endregion

        #region 数据库管理


        /// <summary>
        /// Passes through to the data-source DAO for the given group id.
        /// </summary>
        public List<DatabaseSourceData> GetDataSourceList(string eFormGroupGuid)
        {
            return databaseSourceDao.GetDataSourceList(eFormGroupGuid);
        }
        /// <summary>
        /// Returns the form id (type 1) or the setting id (any other type) with "_" and the root
        /// group number appended when the root group has both an app id and a group number and the
        /// id contains no underscore. Example: "f1" with group number "G7" gives "f1_G7"; "f1_x"
        /// stays unchanged.
        /// </summary>
        private string NewFormId(FormData formData, int type) //0 pc 1 mobile
        {
            string appGroupNo = string.Empty;

            var group = formGroupDao.GetById(formData.GroupId);
            if (group != null)
            {
                var rootGroup = formGroupDao.GetById(group.RootId);
                if (rootGroup != null && !string.IsNullOrEmpty(rootGroup.AppId) && !string.IsNullOrEmpty(rootGroup.GroupNo))
                {
                    appGroupNo = "_" + rootGroup.GroupNo;
                }
            }

            if (type == 1)
            {
                // Splitting on "_" gives one part only when there is no underscore, so ids that
                // already carry a suffix are left alone.
                if (formData.Id.Split("_").Length <= 1)
                {
                    return formData.Id + appGroupNo;
                }
                else
                {
                    return formData.Id;
                }
            }
            else
            {
                if (formData.FormSettingId.Split("_").Length <= 1)
                {
                    return formData.FormSettingId + appGroupNo;
                }
                else
                {
                    return formData.FormSettingId;
                }
            }
        }

        /// <summary>
        /// Adds "_" and the root group number to an id that has no underscore yet, when the group
        /// resolves to a root group with both an app id and a group number. Empty group or id
        /// values come back unchanged.
        /// </summary>
        private string FixInbizId(string groupId, string bizId)
        {
            if (string.IsNullOrEmpty(groupId) || string.IsNullOrEmpty(bizId))
            {
                return bizId;
            }
            string appGroupNo = string.Empty;

            var group = formGroupDao.GetById(groupId);
            if (group != null)
            {
                var rootGroup = formGroupDao.GetById(group.RootId);
                if (rootGroup != null && !string.IsNullOrEmpty(rootGroup.AppId) && !string.IsNullOrEmpty(rootGroup.GroupNo))
                {
                    appGroupNo = "_" + rootGroup.GroupNo;
                }
            }

            // "f1" with group number "G7" becomes "f1_G7"; "f1_G7" or any id already containing an
            // underscore is returned as is, which keeps the suffix from being added twice.
            if (bizId.Split("_").Length <= 1)
            {
                return bizId + appGroupNo;
            }
            else
            {
                return bizId;
            }
        }
        /// <summary>
        /// Inserts the record and returns it as read back by its id.
        /// </summary>
        public DatabaseSourceData CreateDataSource(DatabaseSourceData data)
        {
            databaseSourceDao.Insert(data);
            return this.GetDataSourceById(data.Id);
        }



        public void EditDataSource(DatabaseSourceData data)
        {
            databaseSourceDao.Update(data);
        }

        /// <summary>
        /// Passes straight through to the DAO's existence check for the id.
        /// </summary>
        public bool CheckDataSourceIsExist(string id)
        {
            return databaseSourceDao.IsExtis(id);
        }

        public DatabaseSourceData GetDataSourceById(string guid)
        {
            return databaseSourceDao.GetById(guid);
        }

        public void DeleteDataSourceByGuid(string id)
        {
            databaseSourceDao.Delete(id);
        }
        #endregion

        #region 数据源管理
        /// <summary>
        /// Creates a built-in PC form for a table in the form group attached to an app id, and
        /// returns null when no such group exists. Ids carry the group number after an underscore,
        /// so FixInbizId in Create leaves them unchanged.
        /// </summary>
        public MelvoZa.Form.IApi.Domain.FormInfo CreateByInBiz(string name, string tableName, string appId)
        {
            FormDTO createInfo = new FormDTO();

            var formGroupData = formGroupDao.GetDataByAppId(appId);
            if (null == formGroupData)
            {
                return null;
            }
            string groupId = formGroupData.Id;
            // A name already used in the group gets the current time appended; an unknown group
            // also counts as a taken name.
            if (this.IsExist(groupId, name))
            {
                name = name + DateTime.Now.ToString("yyyyMMddHHmmsss");
            }


            // The form id is a twelve-digit timestamp (two digits each for year, month, day, hour,
            // minute and second) followed by "_" and the group number.
            createInfo.Id = DateTime.Now.ToString("yyMMddHHmmss") + "_" + formGroupData.GroupNo;
            createInfo.FormSettingId = System.Guid.NewGuid().ToString() + "_" + formGroupData.GroupNo;
            createInfo.Theme = "default";
            createInfo.FormName = name;
            createInfo.Style = "gray";
            createInfo.Assembly = string.Empty;
            createInfo.JsExtend = string.Empty;
            createInfo.GroupId = groupId;
            createInfo.DataSourceType = DataSourceType.BuildIn;
            createInfo.TableName = tableName;
            createInfo.PageType = PageType.Computer;
            createInfo.ConnStringKey = "edoc2v5";
            createInfo.ModifiedTime = createInfo.CreateTime = DateTime.Now;
            createInfo.CreatorId = Utility.CurrentUser.ID;
            // Requires a current user, since its id becomes the creator; Create then builds the
            // version 1 and development setting rows.
            return this.Create(createInfo);
        }
        #endregion

        /// <summary>
        /// Copies the DTO's resources onto the form row and saves it; setting rows and cache
        /// entries are not touched, unlike UpdateResourcesById.
        /// </summary>
        public void UpdateResources(FormDTO developFormDto)
        {
            FormData formEntity = formDao.GetById(developFormDto.Id);
            if (null != formEntity)
            {
                formEntity.Resources = developFormDto.Resources;
            }
            formDao.Update(formEntity);
        }
    }
}

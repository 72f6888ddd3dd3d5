/*
 * Aggregate root for a sample record holding a code, name, sort order, remark and a nullable
 * disabled flag. The constructor and Update validate the text fields against SampleConsts limits.
 * Sort changes only through the constructor or AdjustSort.
 */
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples
{
    /// <summary>
    /// 聚合根enity
    /// </summary>
    public class Sample : FullAuditedAggregateRoot<Guid>
    {
        protected Sample()
        {
        }

        public Sample(
            Guid id,
            string code,
            string name,
            int sort = 0,
            string? remark = null) :
            base(id)
        {
            // NotNullOrWhiteSpace throws for a code or name that is null, blank or too long.
            // Check.Length on the remark allows null and only enforces the maximum length.
            Code = Check.NotNullOrWhiteSpace(code, "编号", maxLength: SampleConsts.MaxCodeLength);
            Name = Check.NotNullOrWhiteSpace(name, "名称", maxLength: SampleConsts.MaxNameLength);
            Sort = sort;
            Remark = Check.Length(remark, "备注", maxLength: SampleConsts.MaxRemarkLength);
        }

        public virtual string Code { get; protected set; }

        public virtual string Name { get; protected set; }

        public virtual int Sort { get; protected set; }

        public virtual string? Remark { get; protected set; }

        public virtual bool? IsDisabled { get; protected set; }


        public virtual void Update(string code,
                string name,
                string? remark = null ,bool? isDisabled =null)
        {
            Code = Check.NotNullOrWhiteSpace(code, "编号", maxLength: SampleConsts.MaxCodeLength);
            Name = Check.NotNullOrWhiteSpace(name, "名称", maxLength: SampleConsts.MaxNameLength);
            Remark = Check.Length(remark, "备注", maxLength: SampleConsts.MaxRemarkLength);
            // Passing null keeps the current flag, so Update can set IsDisabled to true or false
            // but never back to null.
            IsDisabled = isDisabled ?? IsDisabled;
        }

        public void AdjustSort(int sort) => Sort = sort;

        /// <summary>
        /// The copy takes a new id, name and sort, reuses Code and Remark, and starts with
        /// IsDisabled null.
        /// </summary>
        public Sample Clone(Guid id, string name, int sort)
        {
            return new Sample(id
                , Code
                , name
                , sort
                , Remark);
        }
    }
}

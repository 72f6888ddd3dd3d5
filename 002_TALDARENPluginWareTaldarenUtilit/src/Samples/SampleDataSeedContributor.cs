/*
 * Inserts 80 demo Sample rows, but only when the seed context carries a "SeedTestData" property
 * whose value is "SeedTestData" and the table is empty.
 */
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples
{
    public class SampleDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ISampleRepository _sampleRepository;
        private readonly IGuidGenerator _guidGenerator;

        public SampleDataSeedContributor(IUnitOfWorkManager unitOfWorkManager
            , IGuidGenerator guidGenerator
            , ISampleRepository sampleRepository)
        {
            this._unitOfWorkManager = unitOfWorkManager;
            this._sampleRepository = sampleRepository;
            this._guidGenerator = guidGenerator;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            //SeedTestData  测试数据
            if (context.Properties.ContainsKey("SeedTestData") && context.Properties["SeedTestData"]?.ToString() == "SeedTestData")
            {
                try
                {
                    // Any failure is written to the console and swallowed, so it does not
                    // propagate to the caller of SeedAsync.
                    await this.SeedSampleDataAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private async Task SeedSampleDataAsync()
        {
            using var unitofWork = _unitOfWorkManager.Begin();

            // The emptiness check keeps repeated seeding from adding duplicates; if any row
            // exists, nothing is inserted.
            if (await _sampleRepository.GetCountAsync().ConfigureAwait(false) == 0)
            {
                var Samples = new List<Sample>();
                // i runs from 1 to 80 and drives every field, so the fifth row gets code
                // Sample_Code5, name Sample_Name5, sort 5 and remark Sample_Remark5.
                for (int i = 1; i <= 80; i++)
                {
                    var sample = new Sample(_guidGenerator.Create(), $"Sample_Code{i}", $"Sample_Name{i}", i, $"Sample_Remark{i}");
                    Samples.Add(sample);
                }
                await this._sampleRepository.InsertManyAsync(Samples).ConfigureAwait(false);
                // Saves the inserted rows within the unit of work begun above.
                await unitofWork.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}

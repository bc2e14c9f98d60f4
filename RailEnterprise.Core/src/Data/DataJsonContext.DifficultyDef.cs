namespace RailEnterprise.Core.Data;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

public sealed partial class DataJsonContext : JsonSerializerContext
{
    private static JsonParameterInfoValues[] DepotParamsCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues { Name = @"StallsBySize", ParameterType = typeof(Dictionary<string, int>), Position = 0, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"StaffPerStall", ParameterType = typeof(int), Position = 1, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"SlowdownAtHalfStaff", ParameterType = typeof(double), Position = 2, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"InitialSpareParts", ParameterType = typeof(int), Position = 3, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"JobsWorkersPerStall", ParameterType = typeof(int), Position = 4, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"TargetSpareParts", ParameterType = typeof(int), Position = 5, IsNullable = false, IsMemberInitializer = true },
        new JsonParameterInfoValues { Name = @"MaxSpareParts", ParameterType = typeof(int), Position = 6, IsNullable = false, IsMemberInitializer = true }
    };
    public JsonTypeInfo<DifficultyDef> DifficultyDef
    {
        get => _DifficultyDef ??= (JsonTypeInfo<DifficultyDef>)Options.GetTypeInfo(typeof(DifficultyDef));
    }
    private JsonTypeInfo<DifficultyDef> Create_DifficultyDef(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<DifficultyDef>(options, out JsonTypeInfo<DifficultyDef> jsonTypeInfo))
        {
            JsonObjectInfoValues<DifficultyDef> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = args => new DifficultyDef { Id = (string)args[0], NameIt = (string)args[1], NameEn = (string)args[2], InitialCapital = (long)args[3], InitialCredit = (long)args[4], BaseInterestRate = (double)args[5], ConstructionCostMultiplier = (double)args[6], TariffMultiplier = (double)args[7], WearMultiplier = (double)args[8], MarketVolatilityMultiplier = (double)args[9], AiCompetitors = (int)args[10], AiCapitalMultiplier = (double)args[11], AiCostDiscount = (double)args[12], PlayerTakeover = (TakeoverRule)args[13], TakeoverRansomYears = (int)args[14], BankruptcyDays = (int)args[15], PublicFromStart = (bool)args[16], PlayerShareAtStart = (double)args[17], Ironman = (IronmanRule)args[18], Depletion = (DepletionRate)args[19] },
                PropertyMetadataInitializer = _ => DifficultyDefPropInit(options),
                ConstructorParameterMetadataInitializer = DifficultyDefCtorParamInit,
                ConstructorAttributeProviderFactory = () => typeof(DifficultyDef).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Array.Empty<Type>(), null),
#if !NETFRAMEWORK && !NETSTANDARD

                SerializeHandler = DifficultyDefSerializeHandler,
#endif
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<DifficultyDef>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

/*
 * Builds the filter for Sample queries. It matches every Sample unless a name was given.
 */
using System;
using System.Linq.Expressions;
using Volo.Abp.Specifications;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples;

public class SampleSpecification : Specification<Sample>
{
    private readonly string _name;

    public SampleSpecification()
    {
    }

    public SampleSpecification(string name = null)
    {
        _name = name;
    }

    public override Expression<Func<Sample, bool>> ToExpression()
    {
        Expression<Func<Sample, bool>> expression = c => true;

        if (_name != null)
        {
            // The match is exact equality; an empty string still filters, and only null does not.
            expression = expression.And(c => c.Name == _name);
        }

        return expression;
    }
}

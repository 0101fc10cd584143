/*
 * Gives derived types value-based equality: two instances are equal when they have the same
 * runtime type and their GetAtomicValues sequences match element by element, using each element's
 * own Equals.
 */
namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;

public abstract class ValueObject
{
    protected abstract IEnumerable<object> GetAtomicValues();

    public override bool Equals(object obj)
    {
        if (obj == null || obj.GetType() != GetType())
        {
            return false;
        }
        var other = (ValueObject)obj;
        var thisValues = GetAtomicValues().GetEnumerator();
        var otherValues = other.GetAtomicValues().GetEnumerator();
        while (thisValues.MoveNext() && otherValues.MoveNext())
        {
            // A null on exactly one side means unequal, while two nulls count as a match.
            if (thisValues.Current == null ^ otherValues.Current == null)
            {
                return false;
            }
            if (thisValues.Current != null && !thisValues.Current.Equals(otherValues.Current))
            {
                return false;
            }
        }
        return !thisValues.MoveNext() && !otherValues.MoveNext();
    }

    public override int GetHashCode()
    {
        // Combines element hashes with XOR, with nulls counting as 0; the unseeded Aggregate
        // throws on an empty sequence, so derived types must yield at least one value.
        return GetAtomicValues()
            .Select(x => x != null ? x.GetHashCode() : 0)
            .Aggregate((x, y) => x ^ y);
    }
    protected static bool EqualOperator(ValueObject left, ValueObject right)
    {
        if (left == null ^ right == null)
        {
            return false;
        }
        return left == null || left.Equals(right);
    }
    protected static bool NotEqualOperator(ValueObject left, ValueObject right)
    {
        return !(EqualOperator(left, right));
    }
}

/*
 * Single untyped hook mapping one object to another object.
 */
namespace Common
{
    public interface ICustomParser
    {
        object parse(object data);
    }
}

/*
 * Two interfaces that expose a nullable ModifyTime or LastUpdateTime to generic code.
 */
namespace Entities.Entities;

public interface IModifyTime
{
    DateTime? ModifyTime { get; set; }
}

public interface ILastUpdateTime
{
    DateTime? LastUpdateTime { get; set; }
}

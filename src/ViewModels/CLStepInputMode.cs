/*
 * Two input modes; an uninitialized CLStepInputMode defaults to Create, value zero.
 */
namespace Chicklist.ViewModels;

public enum CLStepInputMode
{
    Create,
    Edit,
}

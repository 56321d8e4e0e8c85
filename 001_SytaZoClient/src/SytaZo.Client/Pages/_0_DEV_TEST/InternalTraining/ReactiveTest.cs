/*
 * Exposes one shared static, nullable callback slot that takes a string and returns a task.
 */
namespace SytaZo.Client.Pages._0_DEV_TEST.InternalTraining;

public static class ReactiveTest
{
    public static Func<string, Task>? SomethingHappened;
}

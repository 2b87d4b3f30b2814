// Stands in for the FFImageLoading namespaces the app imports without using a member: one empty type each.
namespace FFImageLoading
{
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    public static class TaskParameter
    {
    }
}

namespace FFImageLoading.Transformations
{
    public static class CircleTransformation
    {
    }
}

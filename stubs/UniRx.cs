// Stand-in for the UniRx package: two files import its namespace and use nothing of it.
namespace UniRx
{
}

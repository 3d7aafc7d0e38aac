namespace ObjectPoolSystem
{
}

namespace Core.States
{
}

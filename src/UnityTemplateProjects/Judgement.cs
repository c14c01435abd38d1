/*
 * Hit ratings declared from Perfect to Miss, giving values 0 to 3.
 */
namespace UnityTemplateProjects
{
    public enum Judgement
    {
        Perfect,
        Good,
        Ok,
        Miss
    }
}

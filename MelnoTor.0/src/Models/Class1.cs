/*
 * Declares an empty public model class with no members or behavior.
 */
using System.Web;

namespace MelnoTor._0.Models
{
    public class Class1
    {
        
    }
}

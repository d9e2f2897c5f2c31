/*
 * Element roles; None equals Undefined, and Header equals Heading.
 */
namespace GuestMobileApp.Model
{
    public enum RoleType {
        Button,
        Heading,
        Link,
        ListItem,
        Undefined,
        None = Undefined,
        Header = Heading
    }
}

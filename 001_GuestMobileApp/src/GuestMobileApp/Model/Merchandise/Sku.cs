namespace GuestMobileApp.Model
{
    public enum RoleType {
        Button,
        Heading,
        Link,
        ListItem,
        Undefined,
        None,
        Header
    }
}

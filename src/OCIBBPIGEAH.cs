public static class OCIBBPIGEAH
{
    public static bool FIGPDDJABNH;
    public static bool OACPHOCEHLH;
}

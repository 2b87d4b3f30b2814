namespace Android { public class Tmp {} }

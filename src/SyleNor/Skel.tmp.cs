namespace SyleNor {
public class NumVector : Vector<int> {
 public NumVector() {} public NumVector(int n):base(n){} public NumVector(int[] a):base(a){} public NumVector(NumVector v):base(v){}
 public NumVector(int a,int b,int c){} public NumVector(int f, params int[] e){}
}
}
namespace RunTimeCheckDLL { }
